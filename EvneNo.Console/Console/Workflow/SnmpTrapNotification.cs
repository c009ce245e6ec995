/*
 * Describes an SNMPv2 trap sent by workflow notifications: target host, port, community,
 * enterprise OID and templated variables. Parse exposes the template tokens of each variable,
 * GenerateNotification fills them with event values into a reduced copy, and ComposeTrapMessage
 * merges that copy back over the template to build the library's trap message. Parse should run
 * before generation, because each variable's Parse caches the tokens its text generation reads.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using EvneNo.Console.Reports;
using Lextm.SharpSnmpLib;
using Lextm.SharpSnmpLib.Messaging;

namespace EvneNo.Console.Workflow
{
	[DataContract(Namespace = DataContracts.Namespace)]
	public class SnmpTrapNotification : BaseNotification, ICloneable<SnmpTrapNotification>
	{
		#region Public constants

		public const Int32 DefaultPort = 162;
		public const String DefaultCommunity = "public";

		#endregion

		#region [ Host ]

		[DataMember(EmitDefaultValue = false)]
		public String Host { get; set; }

		#endregion
		#region [ Port ]

		[DataMember(EmitDefaultValue = false)]
		public Int32 Port { get; set; }

		#endregion
		#region [ Community ]

		[DataMember(EmitDefaultValue = false)]
		public String Community { get; set; }

		#endregion
		#region [ EnterpriseOid ]

		[DataMember(EmitDefaultValue = false)]
		public UInt32[] EnterpriseOid { get; set; }

		#endregion
		#region [ Variables ]

		[DataMember(EmitDefaultValue = false)]
		public List<SnmpVariable> Variables { get; set; }

		#endregion

		#region [ Description ]

		/// <summary>
		/// Shows host and port, e.g. Host "trapsrv" with Port 162 gives "trapsrv:162" and Port 0
		/// gives "trapsrv"; no host gives an empty string.
		/// </summary>
		public override String Description
		{
			get
			{
				if (Host.IsNullOrEmpty())
				{
					return String.Empty;
				}

				return Port > 0 ?
					Host + ":" + Port :
					Host;
			}
		}

		#endregion
		#region [ Type ]

		public override NotificationType Type => NotificationType.SnmpTrapV2;

		#endregion

		#region [ Clone ]

		/// <summary>
		/// The OID array and the variables are copied, so edits to the clone leave this instance
		/// alone; an empty OID or variable list becomes null.
		/// </summary>
		public SnmpTrapNotification Clone()
		{
			return new SnmpTrapNotification
			{
				Id = Id,
				EditState = EditState,
				Host = Host,
				Port = Port,
				Community = Community,
				EnterpriseOid = EnterpriseOid.IsEmpty() ? null : EnterpriseOid.ToArray(),
				Variables = Variables.IsEmpty() ? null : Variables.Select(v => v.Clone()).ToList()
			};
		}

		#endregion

		#region [ Parse ]

		public override IEnumerable<object> Parse()
		{
			if (Variables.IsEmpty())
			{
				yield break;
			}

			foreach (SnmpVariable variable in Variables)
			{
				foreach (object token in variable.Parse())
				{
					yield return token;
				}
			}
		}

		#endregion
		#region [ GenerateNotification ]

		/// <summary>
		/// The result's copy holds only variables whose text contained values to fill, each with
		/// its OID and filled text; if none did, the copy is null. The recipient is always the
		/// host.
		/// </summary>
		public override GeneratedNotification GenerateNotification(Dictionary<Object, Object> variableValues,
			INotificationGenerationExtraDataProvider extraDataProvider)
		{
			SnmpTrapNotification notification = null;
			if (!Variables.IsEmpty())
			{
				var parsedVariables = new List<SnmpVariable>();
				foreach (SnmpVariable variable in Variables)
				{
					Boolean anyVariables;
					String processedValue = variable.GenerateValueText(variableValues, out anyVariables);

					if (!anyVariables)
					{
						continue;
					}

					parsedVariables.Add(new SnmpVariable
					{
						Oid = variable.Oid,
						Value = processedValue,
					});
				}

				if (parsedVariables.Count > 0)
				{
					notification = new SnmpTrapNotification
					{
						Variables = parsedVariables,
					};
				}
			}

			return new GeneratedNotification(this, notification, false)
			{
				Recipients =
				{
					new RecipientInfo(Host, null)
				}
			};
		}

		#endregion
		#region [ SerializeInternal ]

		protected override String SerializeInternal()
		{
			return ConversionHelper.GetStringFromObject(this);
		}

		#endregion

		#region [ ComposeTrapMessage ]

		/// <summary>
		/// A parsed variable replaces the template variable with the same OID; template variables
		/// without a match, or all of them when nothing was parsed, are sent as is. Request id and
		/// time are zero, and an empty community falls back to public.
		/// </summary>
		public TrapV2Message ComposeTrapMessage(SnmpTrapNotification parsedNotification)
		{
			var variables = new List<Variable>();
			if (!Variables.IsEmpty())
			{
				List<SnmpVariable> parsedVariables;
				if (parsedNotification == null || parsedNotification.Variables.IsEmpty())
				{
					parsedVariables = Variables;
				}
				else
				{
					parsedVariables = new List<SnmpVariable>();
					foreach (SnmpVariable variable in Variables)
					{
						SnmpVariable parsedVariable = parsedNotification.Variables.FirstOrDefault(v => v.Oid == variable.Oid);
						parsedVariables.Add(parsedVariable ?? variable);
					}
				}

				variables.AddRange(parsedVariables.Select(v => v.CreateVariable()));
			}

			return new TrapV2Message(
				0,
				VersionCode.V2,
				new OctetString(Community.IsNullOrEmpty() ? DefaultCommunity : Community),
				new ObjectIdentifier(EnterpriseOid),
				0,
				variables);
		}

		#endregion
	}
}
