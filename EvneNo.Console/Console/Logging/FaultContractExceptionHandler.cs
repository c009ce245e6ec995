/*
 * Enterprise Library exception handler that replaces a handled exception with a
 * FaultContractWrapperException carrying a new instance of a configured fault contract type. Its
 * settings come from the configuration attribute collection. When an error code is configured, it
 * is parsed as a member of the enum type of a named property and set on that instance. The
 * wrapper's message is the configured text, or the original exception's message when none is set.
 */
namespace EvneNo.Console.Logging {

	using System;
	using System.Collections.Specialized;
	using System.Reflection;
	using Microsoft.Practices.EnterpriseLibrary.Common.Configuration;
	using Microsoft.Practices.EnterpriseLibrary.ExceptionHandling;
	using Microsoft.Practices.EnterpriseLibrary.ExceptionHandling.Configuration;
	using Microsoft.Practices.EnterpriseLibrary.ExceptionHandling.WCF;

	[ConfigurationElementType(typeof(CustomHandlerData))]
	public class FaultContractExceptionHandler : IExceptionHandler {

		private readonly Type faultContractType;
		private readonly String exceptionMessage;
		private readonly String errorCodeProperty;
		private readonly String errorCode;

		public FaultContractExceptionHandler(NameValueCollection attributes) {
			if (attributes == null) {
				throw new ArgumentNullException("attributes");
			}
			// The type named here must have a public parameterless constructor, because
			// HandleException creates each fault with Activator.CreateInstance.
			this.faultContractType = Type.GetType(attributes["faultContractType"]);
			this.exceptionMessage = attributes["exceptionMessage"];
			// With no errorCodeProperty attribute, the error code is written to a property named
			// Code.
			this.errorCodeProperty = attributes["errorCodeProperty"] ?? "Code";
			this.errorCode = attributes["errorCode"];
		}

		public Exception HandleException(Exception exception, Guid handlingInstanceId) {
			if (exception == null) {
				throw new ArgumentNullException("exception");
			}
			Object faultContract = Activator.CreateInstance(this.faultContractType);

			if (!StringUtility.IsNullOrEmpty(this.errorCode)) {
				PropertyInfo p = this.faultContractType.GetProperty(this.errorCodeProperty);
				// The property's type must be an enum. For example, errorCode "Timeout" sets the
				// property to that enum's Timeout member, and a name that is not a member makes
				// Enum.Parse throw.
				var faultCode = Enum.Parse(p.PropertyType, this.errorCode);
				p.SetValue(faultContract, faultCode, null);
			}

			return new FaultContractWrapperException(
				faultContract,
				handlingInstanceId,
				(StringUtility.IsNullOrEmpty(this.exceptionMessage)) ? exception.Message : this.exceptionMessage);
		}
	}
}
