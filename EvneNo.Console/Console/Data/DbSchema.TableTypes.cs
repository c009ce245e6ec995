/*
 * Describes the column layouts of several SQL Server table types, with one nested class per type
 * built from SqlMetaData descriptors. Each constructor creates its descriptors, exposes each
 * through a read-only property, and appends them to the inherited columns list in a fixed order.
 * TypeName returns a constant name for each type. Records built from SqlMetaData address fields by
 * position, so the order of the Add calls sets each column's ordinal, and changing it shifts every
 * later column.
 */
using System;
using System.CodeDom.Compiler;
using System.Data;
using Microsoft.SqlServer.Server;
using EvneNo.Data;

namespace EvneNo.Console.Data
{
	public static partial class DbSchema
	{

		#region Public Classes

		public class ActiveDirectoryGroupsTableDbType: DbTableType
		{

			#region Public Constructors

			/// <summary>
			/// Two columns: a GUID key, then a name of at most 512 characters. The (long) cast
			/// selects the SqlMetaData overload that takes a maximum length.
			/// </summary>
			public ActiveDirectoryGroupsTableDbType()
			{
				this.Id = new SqlMetaData("Id", SqlDbType.UniqueIdentifier);
				this.Name = new SqlMetaData("Name", SqlDbType.NVarChar, (long)512);
				// Add order sets ordinals, so Id is 0 and Name is 1.
				this.columns.Add(this.Id);
				this.columns.Add(this.Name);
			}

			#endregion

			#region Public Properties

			/// <summary>
			/// Each TypeName override returns a fixed string naming the table type its class
			/// describes.
			/// </summary>
			public override string TypeName
			{
				get
				{
					return "ActiveDirectoryGroupsTable";
				}
			}
			public SqlMetaData Id { get; private set; }
			public SqlMetaData Name { get; private set; }

			#endregion

		}

		public class ActiveDirectoryUsersTableDbType: DbTableType
		{

			#region Public Constructors

			/// <summary>
			/// Eight columns. DisplayName uses SqlMetaData.Max, meaning NVARCHAR(MAX) with no
			/// length cap, while Name, Path and Email are capped at 512 characters.
			/// </summary>
			public ActiveDirectoryUsersTableDbType()
			{
				this.Id = new SqlMetaData("Id", SqlDbType.UniqueIdentifier);
				this.Name = new SqlMetaData("Name", SqlDbType.NVarChar, (long)512);
				this.DisplayName = new SqlMetaData("DisplayName", SqlDbType.NVarChar, SqlMetaData.Max);
				this.Path = new SqlMetaData("Path", SqlDbType.NVarChar, (long)512);
				this.Email = new SqlMetaData("Email", SqlDbType.NVarChar, (long)512);
				// IsLocked and ConsoleUser are Bit columns and hold boolean values.
				this.IsLocked = new SqlMetaData("IsLocked", SqlDbType.Bit);
				this.ConsoleUser = new SqlMetaData("ConsoleUser", SqlDbType.Bit);
				this.ManagerId = new SqlMetaData("ManagerId", SqlDbType.UniqueIdentifier);
				// Columns are appended in declaration order, so Id is ordinal 0 and ManagerId is
				// ordinal 7.
				this.columns.Add(this.Id);
				this.columns.Add(this.Name);
				this.columns.Add(this.DisplayName);
				this.columns.Add(this.Path);
				this.columns.Add(this.Email);
				this.columns.Add(this.IsLocked);
				this.columns.Add(this.ConsoleUser);
				this.columns.Add(this.ManagerId);
			}

			#endregion

			#region Public Properties

			public override string TypeName
			{
				get
				{
					return "ActiveDirectoryUsersTable";
				}
			}
			public SqlMetaData Id { get; private set; }
			public SqlMetaData Name { get; private set; }
			public SqlMetaData DisplayName { get; private set; }
			public SqlMetaData Path { get; private set; }
			public SqlMetaData Email { get; private set; }
			public SqlMetaData IsLocked { get; private set; }
			public SqlMetaData ConsoleUser { get; private set; }
			public SqlMetaData ManagerId { get; private set; }

			#endregion

		}

		public class AuditLogTableDbType: DbTableType
		{

			#region Public Constructors

			public AuditLogTableDbType()
			{
				// SqlDbType.DateTime is SQL Server's datetime, which covers only years 1753
				// through 9999 with roughly 3 ms precision.
				this.Timestamp = new SqlMetaData("Timestamp", SqlDbType.DateTime);
				this.Type = new SqlMetaData("Type", SqlDbType.Int);
				// User, Host and IPAddress are non-Unicode VarChar with limits of 2048, 256 and 50
				// characters, unlike the NVarChar(MAX) Information column.
				this.User = new SqlMetaData("User", SqlDbType.VarChar, (long)2048);
				this.Host = new SqlMetaData("Host", SqlDbType.VarChar, (long)256);
				this.IPAddress = new SqlMetaData("IPAddress", SqlDbType.VarChar, (long)50);
				this.Information = new SqlMetaData("Information", SqlDbType.NVarChar, SqlMetaData.Max);
				// Timestamp is ordinal 0 and Information ordinal 5.
				this.columns.Add(this.Timestamp);
				this.columns.Add(this.Type);
				this.columns.Add(this.User);
				this.columns.Add(this.Host);
				this.columns.Add(this.IPAddress);
				this.columns.Add(this.Information);
			}

			#endregion

			#region Public Properties

			public override string TypeName
			{
				get
				{
					return "AuditLogTable";
				}
			}
			public SqlMetaData Timestamp { get; private set; }
			public SqlMetaData Type { get; private set; }
			public SqlMetaData User { get; private set; }
			public SqlMetaData Host { get; private set; }
			public SqlMetaData IPAddress { get; private set; }
			public SqlMetaData Information { get; private set; }

			#endregion

		}

		public class ClassificationsRulesTableDbType: DbTableType
		{

			#region Public Constructors

			public ClassificationsRulesTableDbType()
			{
				// Each row pairs a ClassificationId with a WorkflowRuleId, both GUIDs, at ordinals
				// 0 and 1.
				this.ClassificationId = new SqlMetaData("ClassificationId", SqlDbType.UniqueIdentifier);
				this.WorkflowRuleId = new SqlMetaData("WorkflowRuleId", SqlDbType.UniqueIdentifier);
				this.columns.Add(this.ClassificationId);
				this.columns.Add(this.WorkflowRuleId);
			}

			#endregion

			#region Public Properties

			public override string TypeName
			{
				get
				{
					return "ClassificationsRulesTable";
				}
			}
			public SqlMetaData ClassificationId { get; private set; }
			public SqlMetaData WorkflowRuleId { get; private set; }

			#endregion

		}

		public class CloudDataTableDbType: DbTableType
		{

			#region Public Constructors

			public CloudDataTableDbType()
			{
				// Here Id and Type are 32-bit Int columns, unlike the TinyInt Type columns of
				// other table types in this file. Admin is capped at 512 characters.
				this.Id = new SqlMetaData("Id", SqlDbType.Int);
				this.Type = new SqlMetaData("Type", SqlDbType.Int);
				this.Admin = new SqlMetaData("Admin", SqlDbType.NVarChar, (long)512);
				this.columns.Add(this.Id);
				this.columns.Add(this.Type);
				this.columns.Add(this.Admin);
			}

			#endregion

			#region Public Properties

			public override string TypeName
			{
				get
				{
					return "CloudDataTable";
				}
			}
			public SqlMetaData Id { get; private set; }
			public SqlMetaData Type { get; private set; }
			public SqlMetaData Admin { get; private set; }

			#endregion

		}

		public class ExchangeServersTableDbType: DbTableType
		{

			#region Public Constructors

			public ExchangeServersTableDbType()
			{
				// Type is TinyInt, so only values 0 to 255 fit. AdHost is limited to 2048
				// characters, while HostUrl, User, Password and LdapQuery are NVarChar(MAX).
				this.Id = new SqlMetaData("Id", SqlDbType.Int);
				this.HostUrl = new SqlMetaData("HostUrl", SqlDbType.NVarChar, SqlMetaData.Max);
				this.AdHost = new SqlMetaData("AdHost", SqlDbType.NVarChar, (long)2048);
				this.Type = new SqlMetaData("Type", SqlDbType.TinyInt);
				this.User = new SqlMetaData("User", SqlDbType.NVarChar, SqlMetaData.Max);
				this.Password = new SqlMetaData("Password", SqlDbType.NVarChar, SqlMetaData.Max);
				this.ChangePassword = new SqlMetaData("ChangePassword", SqlDbType.Bit);
				this.LdapQuery = new SqlMetaData("LdapQuery", SqlDbType.NVarChar, SqlMetaData.Max);
				// Eight columns in this order give Id ordinal 0 and LdapQuery ordinal 7.
				this.columns.Add(this.Id);
				this.columns.Add(this.HostUrl);
				this.columns.Add(this.AdHost);
				this.columns.Add(this.Type);
				this.columns.Add(this.User);
				this.columns.Add(this.Password);
				this.columns.Add(this.ChangePassword);
				this.columns.Add(this.LdapQuery);
			}

			#endregion

			#region Public Properties

			public override string TypeName
			{
				get
				{
					return "ExchangeServersTable";
				}
			}
			public SqlMetaData Id { get; private set; }
			public SqlMetaData HostUrl { get; private set; }
			public SqlMetaData AdHost { get; private set; }
			public SqlMetaData Type { get; private set; }
			public SqlMetaData User { get; private set; }
			public SqlMetaData Password { get; private set; }
			public SqlMetaData ChangePassword { get; private set; }
			public SqlMetaData LdapQuery { get; private set; }

			#endregion

		}

		public class IPsTableDbType: DbTableType
		{

			#region Public Constructors

			public IPsTableDbType()
			{
				// Four TinyInt columns, each holding 0 to 255. A row with values 10, 0, 0, 1 fills
				// Octet1 through Octet4 in that order.
				this.Octet1 = new SqlMetaData("Octet1", SqlDbType.TinyInt);
				this.Octet2 = new SqlMetaData("Octet2", SqlDbType.TinyInt);
				this.Octet3 = new SqlMetaData("Octet3", SqlDbType.TinyInt);
				this.Octet4 = new SqlMetaData("Octet4", SqlDbType.TinyInt);
				this.columns.Add(this.Octet1);
				this.columns.Add(this.Octet2);
				this.columns.Add(this.Octet3);
				this.columns.Add(this.Octet4);
			}

			#endregion

			#region Public Properties

			public override string TypeName
			{
				get
				{
					return "IPsTable";
				}
			}
			public SqlMetaData Octet1 { get; private set; }
			public SqlMetaData Octet2 { get; private set; }
			public SqlMetaData Octet3 { get; private set; }
			public SqlMetaData Octet4 { get; private set; }

			#endregion

		}

		public class MatchPreviewsTableDbType: DbTableType
		{

			#region Public Constructors

			public MatchPreviewsTableDbType()
			{
				// Start is BigInt, a 64-bit integer. Both text columns are NVarChar(MAX). Hash is
				// Binary with length 20, a fixed 20-byte field.
				this.Start = new SqlMetaData("Start", SqlDbType.BigInt);
				this.TextBefore = new SqlMetaData("TextBefore", SqlDbType.NVarChar, SqlMetaData.Max);
				this.TextAfter = new SqlMetaData("TextAfter", SqlDbType.NVarChar, SqlMetaData.Max);
				this.Hash = new SqlMetaData("Hash", SqlDbType.Binary, (long)20);
				// Start is ordinal 0 and Hash ordinal 3.
				this.columns.Add(this.Start);
				this.columns.Add(this.TextBefore);
				this.columns.Add(this.TextAfter);
				this.columns.Add(this.Hash);
			}

			#endregion

			#region Public Properties

			public override string TypeName
			{
				get
				{
					return "MatchPreviewsTable";
				}
			}
			public SqlMetaData Start { get; private set; }
			public SqlMetaData TextBefore { get; private set; }
			public SqlMetaData TextAfter { get; private set; }
			public SqlMetaData Hash { get; private set; }

			#endregion

		}

		public class NotificationsTableDbType: DbTableType
		{

			#region Public Constructors

			public NotificationsTableDbType()
			{
				// Type and EventType are TinyInt (0 to 255), IsNew and Repeating are Bit, and
				// Definition uses SqlDbType.Xml, so it carries XML content rather than plain text.
				this.Id = new SqlMetaData("Id", SqlDbType.Int);
				this.Type = new SqlMetaData("Type", SqlDbType.TinyInt);
				this.Definition = new SqlMetaData("Definition", SqlDbType.Xml);
				this.EventType = new SqlMetaData("EventType", SqlDbType.TinyInt);
				this.IsNew = new SqlMetaData("IsNew", SqlDbType.Bit);
				this.Repeating = new SqlMetaData("Repeating", SqlDbType.Bit);
				// Definition sits at ordinal 2, between Type and EventType.
				this.columns.Add(this.Id);
				this.columns.Add(this.Type);
				this.columns.Add(this.Definition);
				this.columns.Add(this.EventType);
				this.columns.Add(this.IsNew);
				this.columns.Add(this.Repeating);
			}

			#endregion

			#region Public Properties

			public override string TypeName
			{
				get
				{
					return "NotificationsTable";
				}
			}
			public SqlMetaData Id { get; private set; }
			public SqlMetaData Type { get; private set; }
			public SqlMetaData Definition { get; private set; }
			public SqlMetaData EventType { get; private set; }
			public SqlMetaData IsNew { get; private set; }
			public SqlMetaData Repeating { get; private set; }

			#endregion

		}

		public class RecipientsTableDbType: DbTableType
		{

			#region Public Constructors

			public RecipientsTableDbType()
			{
				// Unlike most types here, the first column is Email (up to 512 characters) rather
				// than an id. DisplayName is unbounded, and the GUID UserId comes last at ordinal
				// 2.
				this.Email = new SqlMetaData("Email", SqlDbType.NVarChar, (long)512);
				this.DisplayName = new SqlMetaData("DisplayName", SqlDbType.NVarChar, SqlMetaData.Max);
				this.UserId = new SqlMetaData("UserId", SqlDbType.UniqueIdentifier);
				this.columns.Add(this.Email);
				this.columns.Add(this.DisplayName);
				this.columns.Add(this.UserId);
			}

			#endregion

			#region Public Properties

			public override string TypeName
			{
				get
				{
					return "RecipientsTable";
				}
			}
			public SqlMetaData Email { get; private set; }
			public SqlMetaData DisplayName { get; private set; }
			public SqlMetaData UserId { get; private set; }

			#endregion

		}

		#endregion

	}

}
