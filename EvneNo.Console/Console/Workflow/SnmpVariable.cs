/*
 * Holds one trap variable as an OID text plus a value text that may contain template tokens, and
 * turns it into a library Variable. The OID is read as dotted numbers or looked up in the loaded
 * MIB, whose node type picks an integer or octet string value. Parse caches the tokens that
 * GenerateValueText later fills.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using Lextm.SharpSnmpLib;
using Lextm.SharpSnmpLib.Mib;

namespace EvneNo.Console.Workflow
{
	[DataContract(Namespace = DataContracts.Namespace)]
	public class SnmpVariable : ICloneable<SnmpVariable>
	{
		#region [ Properties ]

		[DataMember(EmitDefaultValue = false)]
		public String Oid { get; set; }

		[DataMember]
		public String Value { get; set; }

		#endregion

		#region [ Clone ]

		public SnmpVariable Clone()
		{
			return new SnmpVariable
			{
				Oid = Oid,
				Value = Value,
			};
		}

		#endregion

		#region [ Constructors ]

		public SnmpVariable()
		{
		}

		public SnmpVariable(String oid, String value)
		{
			Oid = oid;
			Value = value;
		}

		#endregion

		#region [ CreateVariable ]

		public Variable CreateVariable()
		{
			return this.CreateVariable(validation: false);
		}

		#endregion

		#region [ Validate ]

		public Variable Validate()
		{
			return this.CreateVariable(validation: true);
		}

		#endregion

		#region [ CreateVariable ]

		/// <summary>
		/// Without a MIB, only numeric OIDs work and every value is sent as an octet string; each
		/// failure surfaces as InformationException.
		/// </summary>
		private Variable CreateVariable(Boolean validation)
		{
			ObjectRegistryBase mib;
			UInt32[] ids;
			try
			{
				mib = SnmpHelper.Mib;
				if (!SnmpHelper.TryConvert(this.Oid, out ids))
				{
					if (mib == null)
					{
						throw new InformationException("The OID value {0} could not be parsed.", this.Oid);
					}

					ids = mib.Translate(this.Oid);
					if (ids == null)
					{
						throw new InformationException("The value {0} could not be found in MIB.", this.Oid);
					}
				}
			}
			catch (Exception ex)
			{
				// Rewraps any lookup error, including those thrown just above, as an
				// InformationException carrying its message.
				throw new InformationException(ex.Message);
			}

			try
			{
				ISnmpData value;
				if (mib == null)
				{
					value = new OctetString(this.Value);
				}
				else
				{
					SearchResult result = mib.Tree.Search(ids);
					// The OID must end exactly on a defined MIB node, with no sub-identifiers left
					// over.
					if (result.Definition?.Entity == null || !result.GetRemaining().IsEmpty())
					{
						throw new InformationException("The element with given OID was not found.");
					}

					var type = result.Definition.Entity as ObjectTypeMacro;
					if (type == null)
					{
						throw new InformationException("The element is of unexpected type.");
					}

					if (type.Syntax is IntegerType)
					{
						value = null;

						// When validating, a value that does not parse to exactly one string token
						// is checked with 0 in place of the number; otherwise Int32.Parse must
						// succeed.
						if (validation)
						{
							List<Object> tokens = this.Parse();
							if (tokens.Count != 1 || (tokens[0] as String) == null)
							{
								value = new Integer32(0);
							}
						}

						if (value == null)
						{
							value = new Integer32(Int32.Parse(this.Value));
						}
					}
					else if (type.Syntax is OctetStringType)
					{
						value = new OctetString(this.Value);
					}
					else
					{
						throw new InformationException("The type of the element is not supported.");
					}
				}

				return new Variable(new ObjectIdentifier(ids), value);
			}
			catch (Exception ex)
			{
				throw new InformationException("Failed parsing the '{0}' value of the {1} element. Error: {2}", this.Value, this.Oid, ex.Message);
			}
		}

		#endregion

		#region [ Parse ]

		/// <summary>
		/// Filled by Parse and read by GenerateValueText; Validate on an integer node also
		/// refreshes it.
		/// </summary>
		private List<Object> parsedValue;

		public List<Object> Parse()
		{
			this.parsedValue = BaseNotification.SplitTextIntoTokens(this.Value);
			return this.parsedValue;
		}

		#endregion
		#region [ GenerateValueText ]

		public String GenerateValueText(Dictionary<Object, Object> variableValues, out Boolean anyVariables)
		{
			anyVariables = false;

			// An empty value yields null text with anyVariables false, so
			// SnmpTrapNotification.GenerateNotification skips this variable.
			if (this.Value.IsNullOrEmpty())
			{
				return null;
			}

			return BaseNotification.ProcessText(this.parsedValue, variableValues, out anyVariables);
		}

		#endregion
	}
}
