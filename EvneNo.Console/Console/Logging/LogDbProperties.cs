/*
 * Reads and writes key/value rows of the Properties table, handling only the Version key. Read
 * ignores any error, so on a database without that table Version stays null and IsCurrentVersion
 * is false. Write inserts one Version row. CreateStructure uses it to stamp CurrentVersion.
 */
namespace EvneNo.Console.Logging {

	using System;
	using EvneNo.Data;
	using EvneNo.Data.SqlBuilder;
	using System.Data;

	public class LogDbProperties {

		public const Int32 CurrentVersion = 1;

		public Int32? Version { get; set; }

		internal void Read(ISQLiteDb db) {

			var sql = new SqlSelect("Properties");
			sql.AddField("Key");
			sql.AddField("Value");

			try {
				using (var reader = db.CreateReader(sql, CommandBehavior.Default)) {

					while (reader.Read()) {
						String key = reader.GetNString(0);
						String value = reader.GetNString(1);

						Func<Int32?> asInt = delegate {
							if (value.IsNullOrEmpty()) {
								return null;
							}
							Int32 n;
							// Empty or non-numeric values give null, so IsCurrentVersion is then
							// false.
							return (Int32.TryParse(value, out n)) ? n : (Int32?)null;
						};

						if (key == "Version") {
							this.Version = asInt();
						}

					}
				}
			} catch {
				// ignore, db is still uninitialized (before update).
			}
		}

		public Boolean IsCurrentVersion {
			get { return (this.Version == CurrentVersion); }
		}

		internal void Write(ISQLiteDb db) {

			var sql = new SqlInsert("Properties");
			sql.AddField("Key", ValueMode.Complex, "?");
			sql.AddField("Value", ValueMode.Complex, "?");
			using (IDbCommand cmd = db.CreateCommand(sql)) {
				SQLiteDataHelper.AddParameter(cmd, DbType.String);
				SQLiteDataHelper.AddParameter(cmd, DbType.String);

				Action<String, Object> insert = delegate(String key, object value) {
					SqlHelper.SetParameter(cmd, 0, key);
					// A null Version is stored as a null value; a Version of 1 is stored as "1".
					SqlHelper.SetParameter(cmd, 1, (value != null) ? value.ToString() : null);
					cmd.ExecuteNonQuery();
				};

				insert("Version", this.Version);
			}
		}
	}
}
