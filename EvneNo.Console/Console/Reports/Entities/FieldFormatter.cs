/*
 * Formats date values with the stored format string under the invariant culture and passes every
 * other value through unchanged.
 */
using System;
using System.Diagnostics;
using System.Globalization;
using System.Xml.Serialization;
using System.Runtime.Serialization;
using EvneNo.Data.SqlBuilder;

namespace EvneNo.Console.Reports.Entities
{
	/// <summary>
	/// Formats field values
	/// </summary>
	[DataContract(Namespace = "http://www.evneno.com")]
	public class FieldFormatter : IFieldDataProcessor
	{
		public FieldFormatter(string format)
		{
			if (StringUtility.IsNullOrEmpty(format))
				throw new ArgumentException("format is null or empty", "format");

			Format = format;
		}

		[DataMember]
		public string Format { get; private set; }

		public object Process(object value)
		{
			var date = value as DateTime?;
			// A boxed DateTime becomes a DateTime? through 'as'. Any other value, or null, yields
			// null, so ?? returns the original input.
			return (object)date?.ToString(Format, CultureInfo.InvariantCulture) ?? value;
		}
	}
}
