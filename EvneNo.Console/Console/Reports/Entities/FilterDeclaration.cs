/*
 * Holds an operator name and string values declared for a filter, with checks that the operator is
 * set and that values are present.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace EvneNo.Console.Reports.Entities
{
	/// <summary>
	/// Definition of a filter's value.
	/// </summary>
	public class FilterDeclaration
	{
		/// <summary>
		/// Operator name.
		/// </summary>
		[XmlAttribute]
		public string Operator { get; set; }
		/// <summary>
		/// Values
		/// </summary>
		[XmlArrayItem("Value")]
		public List<string> Values { get; set; }

		internal void Verify()
		{
			if (StringUtility.IsNullOrEmpty(Operator))
				throw new ApplicationException("The operator was not set.");
		}

		internal void VerifyValues()
		{
			VerifyValues(false);
		}

		internal void VerifyValues(bool onlyOne)
		{
			// Null and empty value lists both throw. With onlyOne, exactly one value is required,
			// so two values throw here, while the parameterless overload accepts them.
			if (Values == null || Values.Count == 0)
				throw new ApplicationException("The values for the filter declaration were not defined.");

			if (onlyOne && Values.Count != 1)
				throw new ApplicationException("There is only one value expected in the filter declaration.");
		}
	}
}
