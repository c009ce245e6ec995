/*
 * Reads and writes settings through database stored procedures. Each call passes a user id taken
 * from the parent section of the setting or section (null when there is no parent), the setting or
 * section name, and a passphrase. Reads use this repository's passphrase when it is set and the
 * database's otherwise. The constructors decide whether auto refresh starts on the global settings
 * table.
 */
namespace EvneNo.Console.Config
{
	using System;
	using System.Collections.Generic;
	using System.Data;
	using System.Linq;
	using EvneNo.Data;
	using EvneNo.Config;

	public class ConsoleSettingsRepository : DbSettingsRepository
	{
		public ConsoleSettingsRepository(IDb db)
			: base(db)
		{
			if (db == null)
			{
				this.InitializeAutoRefresh();
			}
		}

		public ConsoleSettingsRepository(bool autoRefresh)
			: base(null)
		{
			if (autoRefresh)
			{
				this.InitializeAutoRefresh();
			}
		}

		private void InitializeAutoRefresh()
		{
			// Hands the global settings table and its name, value and encrypted columns to the
			// base class's auto refresh.
			this.InitiateAutoRefresh(Data.DbSchema.GlobalSettings, new List<string>
			{
				Data.DbSchema.GlobalSettings.Name,
				Data.DbSchema.GlobalSettings.Value,
				Data.DbSchema.GlobalSettings.Encrypted,
			});
		}

		private static Guid? GetUserId(ISettingValue setting)
		{
			return GetUserId(setting.Parent);
		}

		private static Guid? GetUserId(ISettingValueParent section)
		{
			// A setting with no parent section is sent with a null user id.
			return section == null ? (Guid?)null : section.UserId;
		}

		protected override DataRowReader CreateGetSettingValueReader(IDb db, ISettingValue setting)
		{
			if (db == null)
			{
				throw new ArgumentNullException("db");
			}

			if (setting == null)
			{
				throw new ArgumentNullException("setting");
			}

			return db.CreateReader(
				"dbo.Data_GetSetting",
				CommandBehavior.SingleRow,
				GetUserId(setting),
				setting.Name,
				this.Passphrase ?? db.Passphrase
				);
		}

		protected override DataRowReader CreateGetSettingsValuesReader(IDb db, List<ISettingValue> settingsToLoad)
		{
			if (db == null)
			{
				throw new ArgumentNullException("db");
			}

			if (settingsToLoad == null)
			{
				throw new ArgumentNullException("settingsToLoad");
			}

			// Starts as null, so an empty list sends a null user id to the procedure.
			Guid? userId = null;

			var firstActionSkipper = new FirstActionSkipper();
			foreach (var item in settingsToLoad)
			{
				var userIdToAssign = GetUserId(item);

				// The first lambda records a user id and the second throws when an item's id
				// differs from it, so one call only serves settings with the same user id; ids A,
				// A, null would throw at the third item.
				firstActionSkipper.Action(
					() =>
					{
						userId = userIdToAssign;
					},
					() =>
					{
						if (userId != userIdToAssign)
						{
							throw new ApplicationException("The settings need to have consistent user ID value.");
						}
					});
			}

			return db.CreateReader(
				"dbo.Data_GetSettings",
				userId,
				EvneNo.Data.SqlHelper.ToTable(settingsToLoad.Select(s => s.Name), false),
				this.Passphrase ?? db.Passphrase
				);
		}

		protected override DataRowReader CreateLoadSettingsFromSectionReader(IDb db, SettingsSection section)
		{
			if (db == null)
			{
				throw new ArgumentNullException("db");
			}

			if (section == null)
			{
				throw new ArgumentNullException("section");
			}

			// Sends the section name with a trailing dot, so section "Auth" is passed as "Auth.".
			return db.CreateReader(
				"dbo.Data_LoadSettingsBySection",
				GetUserId(section),
				section.Name + ".",
				this.Passphrase ?? db.Passphrase
				);
		}

		protected override void SetSettingValue(IDb db, ISettingValue setting, string passphrase)
		{
			if (db == null)
			{
				throw new ArgumentNullException("db");
			}

			if (setting == null)
			{
				throw new ArgumentNullException("setting");
			}

			// Sends the value as text along with its default flag, and passes the passphrase only
			// when the setting is encrypted, otherwise null.
			db.ExecuteStoredProcedure(
				"dbo.Data_SetSetting",
				GetUserId(setting),
				setting.Name,
				setting.ToString(),
				setting.IsDefault,
				setting.Encrypted ? passphrase : null
				);
		}
	}
}
