// Stands in for Enterprise Library Exception Handling (Microsoft.Practices.EnterpriseLibrary.
// ExceptionHandling and its WCF part), which is not served: the handler interface, the formatter
// base that walks an exception and its inner ones, and the WCF fault wrapper.
using System;
using System.Collections.Specialized;
using System.Reflection;

namespace Microsoft.Practices.EnterpriseLibrary.ExceptionHandling
{
    public interface IExceptionHandler
    {
        Exception HandleException(Exception exception, Guid handlingInstanceId);
    }

    /// <summary>
    /// Format writes the description, the time, then each exception from the outermost inward:
    /// its type, message, source, help link, public properties and fields, and stack trace.
    /// </summary>
    public abstract class ExceptionFormatter
    {
        static readonly string[] Skipped = { "Message", "Source", "HelpLink", "StackTrace", "InnerException", "TargetSite", "Data" };

        protected ExceptionFormatter(Exception exception, Guid handlingInstanceId)
        {
            Exception = exception ?? throw new ArgumentNullException(nameof(exception));
            HandlingInstanceId = handlingInstanceId;
        }

        public Exception Exception { get; }

        public Guid HandlingInstanceId { get; }

        public NameValueCollection AdditionalInfo { get; } = new NameValueCollection
        {
            { "MachineName", Environment.MachineName },
            { "AppDomainName", AppDomain.CurrentDomain.FriendlyName },
        };

        public virtual void Format()
        {
            WriteDescription();
            WriteDateTime(DateTime.UtcNow);
            WriteException(Exception, null);
        }

        protected virtual void WriteException(Exception exceptionToFormat, Exception outerException)
        {
            WriteExceptionType(exceptionToFormat.GetType());
            WriteMessage(exceptionToFormat.Message);
            WriteSource(exceptionToFormat.Source);
            WriteHelpLink(exceptionToFormat.HelpLink);
            WriteReflectionInfo(exceptionToFormat);
            WriteStackTrace(exceptionToFormat.StackTrace);
            if (outerException == null)
                WriteAdditionalInfo(AdditionalInfo);
            if (exceptionToFormat.InnerException != null)
                WriteException(exceptionToFormat.InnerException, exceptionToFormat);
        }

        protected void WriteReflectionInfo(Exception exceptionToFormat)
        {
            var type = exceptionToFormat.GetType();
            foreach (var property in type.GetProperties(BindingFlags.Instance | BindingFlags.Public))
            {
                if (property.CanRead && property.GetIndexParameters().Length == 0 && Array.IndexOf(Skipped, property.Name) < 0)
                    WritePropertyInfo(property, property.GetValue(exceptionToFormat, null));
            }
            foreach (var field in type.GetFields(BindingFlags.Instance | BindingFlags.Public))
                WriteFieldInfo(field, field.GetValue(exceptionToFormat));
        }

        protected abstract void WriteDescription();

        protected abstract void WriteDateTime(DateTime utcNow);

        protected abstract void WriteExceptionType(Type exceptionType);

        protected abstract void WriteMessage(string message);

        protected abstract void WriteSource(string source);

        protected abstract void WriteHelpLink(string helpLink);

        protected abstract void WriteStackTrace(string stackTrace);

        protected abstract void WritePropertyInfo(PropertyInfo propertyInfo, object value);

        protected abstract void WriteFieldInfo(FieldInfo fieldInfo, object value);

        protected abstract void WriteAdditionalInfo(NameValueCollection additionalInformation);
    }
}

namespace Microsoft.Practices.EnterpriseLibrary.ExceptionHandling.Configuration
{
    /// <summary>Names the configuration data of a custom handler; this replacement reads no configuration file.</summary>
    public class CustomHandlerData
    {
    }
}

namespace Microsoft.Practices.EnterpriseLibrary.ExceptionHandling.WCF
{
    /// <summary>Carries the fault contract that a WCF service sends back in place of the exception.</summary>
    [Serializable]
    public class FaultContractWrapperException : Exception
    {
        public FaultContractWrapperException(object faultContract, Guid handlingInstanceId, string message) : base(message)
        {
            FaultContract = faultContract;
            HandlingInstanceId = handlingInstanceId;
        }

        public object FaultContract { get; }

        public Guid HandlingInstanceId { get; }
    }
}
