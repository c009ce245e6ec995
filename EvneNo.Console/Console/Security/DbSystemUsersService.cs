/*
 * Stores console users in the database and manages them: listing, lookup, creation, password
 * checks and changes, editing, locking, deletion and last log-on stamps. Public members open a
 * DbScope over the injected IDb and usually run inside an explicit transaction. Most per-user work
 * goes through ProcessUserInfo, which loads a private UserInfo (stored hash, salt, failed log-on
 * count) and runs a callback on it in the same transaction. Passwords are hashed with a per-user
 * Base64 salt by HashPassword, and candidate passwords are checked against the configured strength
 * level before any database work.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Security.Cryptography;
using System.Text;
using EvneNo.Config;
using EvneNo.Console.Config;
using EvneNo.Console.Data;
using EvneNo.Console.DataFiltering;
using EvneNo.Console.Reports.Filtering;
using EvneNo.Data;
using EvneNo.Data.SqlBuilder;
using EvneNo.Security;

namespace EvneNo.Console.Security
{
	/// <summary>
	/// Works through the IDb passed to its constructor; the parameterless constructor leaves it
	/// unset.
	/// </summary>
	public class DbSystemUsersService: ISystemUsersService, IDisposable
	{
		private readonly IDb currentDb;

		/// <summary>
		/// Columns are read by position, so the AddField order must match the reader indexes: 0–6
		/// always, and 7–8 (Path, IsHidden) only when isAD is true. The columns beyond Id and Name
		/// go through dynamic because DbTableWithNameAndId exposes only those two. Sorting falls
		/// back to Name when the request adds no order. The count reported in totalRecords comes
		/// from GetTotalCount after the page is read.
		/// </summary>
		internal static List<SystemUser> LoadConsoleUsers(IDb db, DbTableWithNameAndId table, bool isAD, GridFilter filter, DataRequestParams info, out int totalRecords)
		{
			if (db == null) throw new ArgumentNullException("db");
			if (table == null) throw new ArgumentNullException("table");

			SqlSelect select = new SqlSelect(table);
			select.AddField(table.Id);
			select.AddField(table.Name);
			dynamic dynamicTable = table;
			select.AddField(dynamicTable.IsLocked);
			select.AddField(dynamicTable.DisplayName);
			select.AddField(dynamicTable.Email);
			select.AddField(dynamicTable.LastLogOnTime);
			select.AddField(dynamicTable.IsLoggedOn);
			if (isAD)
			{
				select.AddField(dynamicTable.Path);
				select.AddField(dynamicTable.IsHidden);
			}

			// The filter is applied only when it is set and builds a non-null group; otherwise
			// every row is a candidate.
			if (filter.IsSet)
			{
				SystemUsersFilterInfoProvider infoProvider = new SystemUsersFilterInfoProvider(table);
				FilterGroup filterGroup = FilterInfoProviderHelper.BuildFilter(infoProvider, filter);
				if (filterGroup != null)
					FilterInfoProviderHelper.BuildFilterConditionsAndJoins(infoProvider, filterGroup, select, true);
			}

			// Order
			if (!info.Order.AddToList(select.Order))
				select.Order.Add(new FieldOrder(table.Name, true));

			select.SetPagingInfo(info);

			var result = new List<SystemUser>();

			// Read once before the loop, so every row uses the same local-time choice when
			// LastLogOnTime is converted.
			bool displayLocalTime = (bool)ServicesRegistry.UserSettings.Data.DisplayLocalTime;

			// Read users
			db.BeginTransaction(IsolationLevel.ReadCommitted);
			try
			{
				using (DataRowReader reader = db.CreateReader(select))
					while (reader.Read())
					{
						var sysUser = new SystemUser(reader.GetGuid(0), reader.GetString(1), reader.GetBool(2))
						{
							DisplayName = reader.GetNString(3),
							Email = reader.GetNString(4),
							LastLogOnTime = ConversionHelper.UpdateTime(displayLocalTime, reader.GetNDateTime(5)),
							IsLoggedOn = reader.GetBool(6)
						};
						if (isAD)
						{
							sysUser.Path = reader.GetNString(7);
							sysUser.IsHidden = reader.GetBool(8);
						}

						result.Add(sysUser);
					}

				totalRecords = db.GetTotalCount(select, result.Count);

				db.CommitTransaction();
			}
			catch
			{
				db.RollbackTransaction();
				throw;
			}

			return result;
		}

		/// <summary>
		/// The salt is stored as Base64 and decoded here. If the created algorithm is keyed, the
		/// salt is fitted to its key length: a longer salt is cut off, and a shorter one is
		/// repeated. For example, a 16-byte salt and a 64-byte key give four copies. Otherwise the
		/// salt bytes are prefixed to the UTF-16 password bytes before hashing. Either way the
		/// digest is returned as Base64, to compare with the stored value.
		/// </summary>
		private static string HashPassword(string password, string salt)
		{
			byte[] data = Encoding.Unicode.GetBytes(password);
			byte[] saltBytes = Convert.FromBase64String(salt);

			using (var hashAlgorithm = HashAlgorithm.Create("SHA1"))
			{
				if (hashAlgorithm is KeyedHashAlgorithm keyedHashAlgorithm)
				{
					if (keyedHashAlgorithm.Key.Length == saltBytes.Length)
					{
						keyedHashAlgorithm.Key = saltBytes;
					}
					else if (keyedHashAlgorithm.Key.Length < saltBytes.Length)
					{
						byte[] keyBytes = new byte[keyedHashAlgorithm.Key.Length];
						Buffer.BlockCopy(saltBytes, 0, keyBytes, 0, keyBytes.Length);
						keyedHashAlgorithm.Key = keyBytes;
					}
					else
					{
						byte[] keyBytes = new byte[keyedHashAlgorithm.Key.Length];
						int destinationOffset = 0;
						while (destinationOffset < keyBytes.Length)
						{
							int count = Math.Min(saltBytes.Length, keyBytes.Length - destinationOffset);
							Buffer.BlockCopy(saltBytes, 0, keyBytes, destinationOffset, count);
							destinationOffset += count;
						}
						keyedHashAlgorithm.Key = keyBytes;
					}
					byte[] bytePassword = keyedHashAlgorithm.ComputeHash(data);
					return Convert.ToBase64String(bytePassword);
				}
				else
				{
					byte[] saltedData = new byte[saltBytes.Length + data.Length];
					Buffer.BlockCopy(saltBytes, 0, saltedData, 0, saltBytes.Length);
					Buffer.BlockCopy(data, 0, saltedData, saltBytes.Length, data.Length);
					byte[] hashBytes = hashAlgorithm.ComputeHash(saltedData);
					return Convert.ToBase64String(hashBytes);
				}
			}
		}

		/// <summary>
		/// Chooses the validator from the configured strength level, and any level other than the
		/// three listed throws. The password is checked before any transaction opens, so a rejected
		/// password causes no database work.
		/// </summary>
		private static void ValidatePassword(string password)
		{
			PasswordStrengthValidator validator;
			switch (GlobalSettings.Current.Auth.PasswordStrength.Value)
			{
				case PasswordStrength.None:
					validator = new PasswordStrengthValidator(1);
					break;
				case PasswordStrength.Basic:
					validator = new PasswordStrengthValidator(6, 2, CharacterClass.Letter, CharacterClass.NonLetter);
					break;
				case PasswordStrength.Strong:
					validator = new PasswordStrengthValidator(8, 3, CharacterClass.LowercaseLetter, CharacterClass.UppercaseLetter, CharacterClass.Digit, CharacterClass.Symbol);
					break;
				default:
					throw new ApplicationException();
			}
			validator.Validate(password);
		}

		/// <summary>
		/// Loads the user with Sec_GetUserInfo and runs the action inside one transaction,
		/// Serializable unless told otherwise. The lock-counter writes from Validate and any edits
		/// therefore commit or roll back together with the read. A missing user commits the empty
		/// read, then either throws InformationException or returns null, depending on
		/// throwWhenNotFound.
		/// </summary>
		private static UserInfo ProcessUserInfo(IDb db, Guid id, Action<IDb, UserInfo> action = null, IsolationLevel isolationLevel = IsolationLevel.Serializable, bool throwWhenNotFound = true)
		{
			if (db == null) throw new ArgumentNullException("db");

			db.BeginTransaction(isolationLevel);
			try
			{
				UserInfo userInfo;
				using (DataRowReader reader = db.CreateReader("dbo.Sec_GetUserInfo", CommandBehavior.SingleRow, id))
					userInfo = reader.Read() ? new UserInfo(id, reader.GetString(0), reader.GetNString(1), reader.GetNString(2), reader.GetString(3), reader.GetString(4), reader.GetBool(5), reader.GetInt(6)) : null;

				if (userInfo == null)
				{
					db.CommitTransaction();
					if (throwWhenNotFound)
						throw new InformationException("The user has not been found.");
					return null;
				}

				action?.Invoke(db, userInfo);

				db.CommitTransaction();

				return userInfo;
			}
			catch
			{
				db.RollbackTransaction();
				throw;
			}
		}

		#region Constructor

		public DbSystemUsersService() {}

		public DbSystemUsersService(IDb db)
		{
			if (db == null) throw new ArgumentNullException("db");
			currentDb = db;
		}

		#endregion

		#region DbScope

		/// <summary>
		/// Each public operation opens its own scope over currentDb and releases it when the
		/// operation ends.
		/// </summary>
		protected DbScope CreateDbScope()
		{
			return new DbScope(currentDb);
		}

		#endregion

		#region ISystemUserService members

		public List<SystemUser> LoadUsers(DataRequestParams info, GridFilter filter, bool canGroup, out int totalRecords)
		{
			using (DbScope scope = CreateDbScope())
				return LoadConsoleUsers(scope.Db, DbSchema.AdminSystemUsers, isAD: false, filter: filter, info: info, totalRecords: out totalRecords);
		}

		/// <summary>
		/// Returns the configured admin if it already exists, and creates it from the configured
		/// password otherwise. An empty admin name disables this and returns null. An empty
		/// password with a missing admin throws instead of creating a user.
		/// </summary>
		public SystemUser EnsureAdminUser(IAuthConfiguration auth = null)
		{
			if (auth == null)
				auth = GlobalSettings.Current.Auth;

			string userName = auth.AdminUserName;
			if (userName.IsNullOrEmpty())
				return null; // Admin is disabled

			using (DbScope scope = CreateDbScope())
			{
				IDb db = scope.Db;
				UserInfo adminUser = GetUserByName(db, userName);
				if (adminUser != null)
					return adminUser;

				// Admin is missing - create it
				string password = auth.AdminUserPassword;
				if (password.IsNullOrEmpty())
					throw new BaseException("The admin user was not regenerated because the default admin password is empty. Set the password through CAT.");

				return CreateUser(db, userName: userName, password: password, null, null);
			}
		}

		public bool ValidateUser(SystemUser user, string password)
		{
			if (user == null) throw new ArgumentNullException("user");

			bool ret = false;
			// ProcessUserInfo throws if the id is unknown. The result leaves the callback through
			// the captured variable.
			using (DbScope scope = CreateDbScope())
				ProcessUserInfo(scope.Db, user.Id, (db, userInfo) => { ret = userInfo.Validate(db, password); });
			return ret;
		}

		public bool CanManageUsers
		{
			get { return true; }
		}

		/// <summary>
		/// The lookup is by exact name and yields at most one user, so the list has zero or one
		/// entry.
		/// </summary>
		public List<SystemUser> GetUsersByName(string name)
		{
			using (DbScope scope = CreateDbScope())
			{
				IDb db = scope.Db;

				db.BeginTransaction(IsolationLevel.ReadCommitted);
				try
				{
					UserInfo userInfo = GetUserByName(db, name);
					db.CommitTransaction();
					List<SystemUser> result = new List<SystemUser>();
					if (userInfo != null)
						result.Add(userInfo);
					return result;
				}
				catch
				{
					db.RollbackTransaction();
					throw;
				}
			}
		}

		private static UserInfo GetUserByName(IDb db, string name)
		{
			if (string.IsNullOrEmpty(name))
				throw new ArgumentException("name cannot be null or empty.", "name");

			using (DataRowReader reader = db.CreateReader("dbo.Sec_GetUserInfoByName", CommandBehavior.SingleRow, name))
				return reader.Read() ? new UserInfo(reader.GetGuid(0), name, reader.GetNString(1), reader.GetNString(2), reader.GetString(3), reader.GetString(4), reader.GetBool(5), reader.GetInt(6)) : null;
		}

		/// <summary>
		/// Uses ReadCommitted and no not-found exception, so an unknown id yields null.
		/// AsSystemUser hands back a plain SystemUser without the hash, salt or counter.
		/// </summary>
		public SystemUser GetUser(Guid? id = default(Guid?))
		{
			id = SystemUser.GetUserId(id);
			if (id == null)
				return null;

			using (DbScope scope = CreateDbScope())
				return ProcessUserInfo(scope.Db, id.Value, isolationLevel: IsolationLevel.ReadCommitted, throwWhenNotFound: false)?.AsSystemUser();
		}

		public SystemUser CreateUser(SystemUser user, string password)
		{
			if (user == null) throw new ArgumentNullException("user");

			using (DbScope scope = CreateDbScope())
			{
				IDb db = scope.Db;

				db.BeginTransaction(IsolationLevel.Serializable);
				try
				{
					SystemUser ret = CreateUser(db, user.Name, password, user.DisplayName, user.Email);
					db.CommitTransaction();
					return ret;
				}
				catch
				{
					db.RollbackTransaction();
					throw;
				}
			}
		}

		/// <summary>
		/// Throws on an empty name or a weak password before anything is written. The hash and its
		/// new salt are both sent to Sec_CreateUser. The returned user carries the id from the
		/// procedure's first row, or is null if no row comes back.
		/// </summary>
		private static SystemUser CreateUser(IDb db, string userName, string password, string displayName, string email)
		{
			if (string.IsNullOrEmpty(userName))
				throw new ArgumentException("userName cannot be null or empty.", "userName");

			ValidatePassword(password);

			string salt = Convert.ToBase64String(EncryptionHelper.GeneratePassword(16));
			using (DataRowReader reader = db.CreateReader("dbo.Sec_CreateUser", CommandBehavior.SingleRow, userName, displayName, HashPassword(password, salt), salt, email))
				return reader.Read() ? new SystemUser(reader.GetGuid(0), userName, isLocked: false) { Email = email } : null;
		}

		/// <summary>
		/// Returns true when at least one row with the id was deleted.
		/// </summary>
		public bool DeleteUser(Guid id)
		{
			SqlDelete delete = new SqlDelete(DbSchema.SystemUsers);
			delete.Where.Add(DbSchema.SystemUsers.Id, AdoNetHelper.Eq, id.ToString());
			using (DbScope scope = CreateDbScope())
			{
				IDb db = scope.Db;

				db.BeginTransaction(IsolationLevel.Serializable);
				try
				{
					bool ret = db.ExecuteNonQuery(delete) > 0;
					db.CommitTransaction();
					return ret;
				}
				catch
				{
					db.RollbackTransaction();
					throw;
				}
			}
		}

		/// <summary>
		/// With no old password, the change skips verification. With one, Validate runs first and
		/// also updates the failed log-on counter and lock flag, so a wrong old password counts as
		/// a failed attempt.
		/// </summary>
		public bool ChangePassword(Guid id, string password, string oldPassword = null)
		{
			ValidatePassword(password);

			bool ret = false;
			using (DbScope scope = CreateDbScope())
				ProcessUserInfo(scope.Db, id, (db, user) =>
				{
					ret = oldPassword.IsNullOrEmpty() || user.Validate(db, oldPassword);
					if (ret)
						user.ChangePassword(db, password);
				});

			return ret;
		}

		/// <summary>
		/// A null password means the password stays unchanged, and then the old password is not
		/// checked. The admin password update through MembershipHelper runs only after a successful
		/// edit that includes a new password.
		/// </summary>
		public bool EditUser(SystemUser user, string password, string oldPassword)
		{
			if (user == null) throw new ArgumentNullException("user");
			bool changePassword = password != null;
			if (changePassword)
				ValidatePassword(password);
			bool ret = false;
			using (DbScope scope = CreateDbScope())
				ProcessUserInfo(scope.Db, user.Id, (db, u) =>
				{
					ret = !changePassword || oldPassword.IsNullOrEmpty() || u.Validate(db, oldPassword);
					if (ret)
					{
						u.EditUser(db, password, user.DisplayName, user.Email);
						if (changePassword)
							MembershipHelper.UpdateAdminPassword(user, password);
					}
				});

			return ret;
		}

		/// <summary>
		/// Sec_UpdateUserLock is called with a failed count of 0, so locking or unlocking also
		/// resets the counter. The result is true when the returned scalar is positive.
		/// </summary>
		public bool LockUser(Guid id, bool lockUser)
		{
			bool ret = false;
			using (DbScope scope = CreateDbScope())
				ProcessUserInfo(scope.Db, id, (db, user) => { ret = user.LockUser(db, lockUser); });

			return ret;
		}

		/// <summary>
		/// Opens its own connection from DbHelper instead of the service's IDb, and writes the
		/// current UTC time formatted by SqlHelper.
		/// </summary>
		internal static void UpdateLastLogOnTime(Guid id, DbTableWithNameAndId table)
		{
			SqlUpdate update = new SqlUpdate(table);
			dynamic dynamicTable = table;
			update.AddField(dynamicTable.LastLogOnTime, SqlHelper.GetDateFullString(DateTime.UtcNow));
			update.Where.Add(table.Id, AdoNetHelper.Eq, id);
			using (IDb db = DbHelper.Create())
				db.ExecuteNonQuery(update);
		}

		public void UpdateLastLogOnTime(Guid id)
		{
			UpdateLastLogOnTime(id, DbSchema.SystemUsers);
		}

		#endregion

		#region IDisposable

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		/// <summary>
		/// Nothing is held that needs releasing; overriding types can extend this.
		/// </summary>
		protected virtual void Dispose(bool disposing)
		{}

		#endregion

		#region class UserInfo

		/// <summary>
		/// Adds the stored hash, salt and failed log-on count to a SystemUser, so checks can run
		/// without another query.
		/// </summary>
		private class UserInfo: SystemUser
		{
			private readonly string password;
			private readonly string salt;
			private int failedLogOnCount;

			public UserInfo(Guid id, string name, string displayName, string email, string password, string salt, bool isLocked, int failedLogOnCount)
				: base(id, name, isLocked: isLocked)
			{
				DisplayName = displayName;
				Email = email;
				this.password = password;
				this.salt = salt;
				this.failedLogOnCount = failedLogOnCount;
			}

			private string HashPassword(string passwordToHash)
			{
				return DbSystemUsersService.HashPassword(passwordToHash, salt);
			}

			public SystemUser AsSystemUser()
			{
				return new SystemUser(Id, Name, IsLocked, Group) { Email = Email, DisplayName = DisplayName };
			}

			/// <summary>
			/// A locked user fails without any write. A match with a zero counter returns with no
			/// update. A match after earlier failures resets the counter to 0 and saves it. A
			/// mismatch increments the counter and locks once it reaches the configured limit; with
			/// a limit of 3, a counter at 2 goes to 3 and locks. Each write joins the caller's
			/// transaction.
			/// </summary>
			public bool Validate(IDb db, string passwordToCheck)
			{
				if (IsLocked)
					return false;

				bool ret = HashPassword(passwordToCheck) == password;
				if (ret)
				{
					if (failedLogOnCount == 0)
						return true; // Avoid update
					failedLogOnCount = 0;
				}
				else
				{
					failedLogOnCount++;
					if (failedLogOnCount >= GlobalSettings.Current.Auth.FailedLogOnCount)
						IsLocked = true;
				}
				db.ExecuteStoredProcedure("dbo.Sec_UpdateUserLock", Id, failedLogOnCount, IsLocked);
				return ret;
			}

			public bool LockUser(IDb db, bool lockUser)
			{
				return db.ExecuteStoredProcedureIntScalar("dbo.Sec_UpdateUserLock", Id, 0, lockUser) > 0;
			}

			public void ChangePassword(IDb db, string newPassword)
			{
				db.ExecuteStoredProcedure("dbo.Sec_ChangeUserPassword", Id, HashPassword(newPassword));
			}

			/// <summary>
			/// Skips the call when there is no new password, email is null and the display name is
			/// unchanged. A new password is hashed with the user's existing salt, and otherwise
			/// null is sent for it.
			/// </summary>
			public void EditUser(IDb db, string newPassword, string displayName, string email)
			{
				if (newPassword.IsNullOrEmpty() && email == null && displayName == DisplayName)
					return; // Save time

				db.ExecuteStoredProcedure("dbo.Sec_EditUser", Id, newPassword.IsNullOrEmpty() ? null : HashPassword(newPassword), displayName, email);
			}
		}

		#endregion
	}
}
