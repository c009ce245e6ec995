/*
 * Describes a field processor read from XML, where the type selects which data processor to build
 * and named string arguments can be looked up.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;

namespace EvneNo.Console.Reports.Entities
{
	public class FieldProcessor
	{
		public List<NameStringValuePair> Args { get; set; }

		[XmlAttribute]
		public FieldProcessorType Type { get; set; }

		public string GetArg(string name)
		{
			if (StringUtility.IsNullOrEmpty(name))
				throw new ArgumentException("name is null or empty.", "name");

			// Name matching ignores case. A null Args list and an unmatched name both end in the
			// design exception.
			var arg = Args?.FirstOrDefault(a => a.Name.EqualsIgnoreCase(name));
			if (arg != null)
				return arg.Value;

			throw new Design.ReportDesignException("The processor argument '{0}' was not found.", name);
		}

		public IFieldDataProcessor CreateDataProcessor()
		{
			// Only the NA type builds a processor; every other type returns null, so callers must
			// handle a null result.
			switch (Type)
			{
				case FieldProcessorType.NA:
					return new NAFieldDataProcessor();

				default:
					return null;
			}
		}
	}
}
