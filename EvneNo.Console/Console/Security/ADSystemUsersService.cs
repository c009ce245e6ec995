/*
 * Serves console users stored for directory forests. All user-management calls throw
 * NotSupportedException, and CanManageUsers reports false. Reads go through the database.
 * LoadUsers fetches console users, then keeps those whose stored path matches a configured forest
 * and, when grouping applies, an included path or group, and labels each with a group name.
 * GetUser reads one row through a stored procedure and falls back to the base lookup.
 * EnsureAdminUser resolves the configured admin name to exactly one user and synchronizes that
 * user into the database.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using EvneNo.Config;
using EvneNo.Console.Config;
using EvneNo.Console.Data;
using EvneNo.Console.Security;
using EvneNo.Data;
using EvneNo.Ldap;
using EvneNo.Data.SqlBuilder;
using EvneNo.Security;
using EvneNo.Unity;

namespace EvneNo.Console.Security
{
	[System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1063:ImplementIDisposableCorrectly", Justification = "CA bug")]
	public class ADSystemUsersService : ADSystemUsersServiceBase, ISystemUsersService, IDisposable
	{
		bool ISystemUsersService.CanManageUsers => false;

		bool ISystemUsersService.DeleteUser(Guid id)
		{
			throw new NotSupportedException();
		}

		bool ISystemUsersService.ChangePassword(Guid id, string password, string oldPassword)
		{
			throw new NotSupportedException();
		}

		public bool EditUser(SystemUser user, string password, string oldPassword)
		{
			throw new NotSupportedException();
		}

		bool ISystemUsersService.LockUser(Guid id, bool lockUser)
		{
			throw new NotSupportedException();
		}

		public void UpdateLastLogOnTime(Guid id)
		{
			DbSystemUsersService.UpdateLastLogOnTime(id, DbSchema.ActiveDirectoryUsers);
		}

		SystemUser ISystemUsersService.CreateUser(SystemUser user, string password)
		{
			throw new NotSupportedException();
		}

		/// <summary>
		/// totalRecords comes from the database query, except in the filtered case, where it
		/// becomes the number of users kept here.
		/// </summary>
		public List<SystemUser> LoadUsers(DataRequestParams info, DataFiltering.GridFilter filter, bool canGroup, out int totalRecords)
		{
			if (info == null)
			{
				throw new ArgumentNullException(nameof(info));
			}

			List<SystemUser> result = new List<SystemUser>();
			IActiveDirectoryConfiguration activeDirectoryConfiguration = ConfigHelper.GetActiveDirectoryConfiguration();
			// An invalid configuration returns an empty list with a zero total, without touching
			// the database.
			if (!activeDirectoryConfiguration.IsValid)
			{
				totalRecords = 0;
				return result;
			}

			List<ForestUserPaths> data = LdapHelper.GetCurrentForestsInfo().GetPreparedUserPaths();
			// Filtering applies only when grouping is allowed and at least one forest has split
			// paths.
			bool isFiltered = canGroup && data.Where(p => !p.SplitPaths.IsEmpty()).SelectMany(p => p.SplitPaths).Any();
			if (isFiltered)
			{
				// This is called only in the filtered case, and before the load below, so that
				// load sees the adjusted parameters.
				info.SetPagingParams();
			}

			List<SystemUser> users;
			using (IDb db = DbHelper.Create())
			{
				users = DbSystemUsersService.LoadConsoleUsers(db, DbSchema.AdminActiveDirectoryUsers, true, filter, info, out totalRecords);
			}

			// With no forest info, users come back unchanged, with the database total and no
			// forest matching.
			if (data.IsEmpty())
			{
				return users;
			}

			// A forest name is shown in Path and Group only when more than one forest is
			// configured.
			bool includedViaAllForests = activeDirectoryConfiguration.Forests != null && activeDirectoryConfiguration.Forests.Count > 1;

			foreach (SystemUser user in users)
			{
				// Users with no path, no resolvable forest or no matching forest entry are never
				// added to the result.
				if (!user.Path.IsNullOrEmpty())
				{
					Forest forest = user.GetForest();
					if (forest != null)
					{
						ForestUserPaths path = data.FirstOrDefault(i => i.Forest.AreServersEqual(forest));
						if (path != null)
						{
							// The stored path is kept here because user.Path is overwritten with
							// the forest name, or null, before matching uses it.
							string path2 = user.Path;
							user.Path = includedViaAllForests ? forest.Name : null;

							if (!isFiltered)
							{
								result.Add(user);
								continue;
							}

							// A forest without split paths includes all its users, grouped under
							// the forest name or an empty string.
							if (path.SplitPaths.IsEmpty())
							{
								result.Add(user);
								user.Group = includedViaAllForests ? forest.Name : string.Empty;
								continue;
							}

							// Non-group path entries are tried first against the path with its
							// host trimmed. Group membership is queried only when none of them
							// matches.
							UserPathInfo entry = LdapHelper.FindIncluded(LdapHelper.TrimHost(path2), path.SplitPaths.Where(s => !s.IsGroup), p => p.Path, true);
							if (entry == null)
							{
								List<UserPathInfo> groups = path.SplitPaths.Where(s => s.IsGroup).ToList();
								if (!groups.IsEmpty())
								{
									using (IDb db = DbHelper.Create())
									{
										// Each group is checked with an EXISTS query, and the
										// first group holding this user wins. A new connection is
										// opened for every user that reaches this check.
										db.BeginTransaction(IsolationLevel.ReadCommitted);

										foreach (UserPathInfo group in groups)
										{
											SqlSelect select = new SqlSelect(DbSchema.ActiveDirectoryUsersInGroups) { Exists = true };
											select.Fields.Add("*");
											select.Where.Add(DbSchema.ActiveDirectoryUsersInGroups.UserId, SqlComparisonOperator.Equals, user.Id);
											select.Where.Add(DbSchema.ActiveDirectoryUsersInGroups.GroupId, SqlComparisonOperator.Equals, group.GroupId);
											if (db.ExecuteIntScalar(select) == 1)
											{
												entry = group;
												break;
											}
										}

										db.CommitTransaction();
									}
								}
							}

							if (entry != null)
							{
								// For example, forest "Corp" with entry "Sales" gives "Corp:
								// Sales" when several forests are configured, and "Sales"
								// otherwise. Users that match nothing are dropped.
								user.Group = includedViaAllForests ? forest.Name + ": " + entry.Name : entry.Name;
								result.Add(user);
							}
						}
					}
				}
			}

			if (isFiltered)
			{
				totalRecords = result.Count;
			}

			// When every kept user has an empty group, the page is cut in memory. For example,
			// Start 20, Limit 10 and 45 kept users removes the first 20 and then trims to 10,
			// leaving users 21–30 while totalRecords stays 45.
			if (isFiltered && result.Select(u => u.Group).All(g => g.IsNullOrEmpty()))
			{
				result.RemoveRange(0, Math.Min(info.Start, result.Count));
				if (result.Count > info.Limit)
				{
					result.RemoveRange(info.Limit, result.Count - info.Limit);
				}
			}

			return result;
		}

		SystemUser ISystemUsersService.GetUser(Guid? id)
		{
			// The id first passes through SystemUser.GetUserId, and a null result returns null
			// without any query.
			id = SystemUser.GetUserId(id);
			if (id == null)
			{
				return null;
			}
			using (IDb db = DbHelper.Create())
			{
				db.BeginTransaction(IsolationLevel.ReadCommitted);

				SystemUser user;
				using (DataRowReader reader = db.CreateReader("dbo.Sec_GetAdUserInfo", CommandBehavior.SingleRow, id.Value))
				{
					// Column 0 is the name and column 4 the flag given to the constructor. Columns
					// 1–3 hold the display name, email and path.
					user = reader.Read()
						? new SystemUser(id.Value, reader.GetString(0), reader.GetBool(4))
						{
							DisplayName = reader.GetNString(1),
							Email = reader.GetNString(2),
							Path = reader.GetNString(3),
						}
						: null;
				}

				db.CommitTransaction();
				if (user != null)
				{
					return user;
				}
			}

			// When the procedure returns no row, the lookup falls back to the base class.
			return base.GetUser(id.Value);
		}

		/// <summary>
		/// auth defaults to the global settings. An empty admin name returns null, and zero or
		/// several matching users throw a BaseException.
		/// </summary>
		public SystemUser EnsureAdminUser(IAuthConfiguration auth = null)
		{
			if (auth == null)
			{
				auth = GlobalSettings.Current.Auth;
			}

			string name = auth.AdminUserName;
			if (name.IsNullOrEmpty())
			{
				return null;
			}

			List<SystemUser> users = GetUsersByName(name);
			if (users.IsEmpty())
			{
				throw new BaseException("The admin user was not regenerated because the user {0} was not found in the Active Directory.", name);
			}

			if (users.Count != 1)
			{
				throw new BaseException("The admin user was not regenerated because the user name {0} is ambiguous. Please specify full URL in CAT as the Admin User Name.", name);
			}

			SystemUser user = users[0];
			// The domain stays null unless the user's forest yields valid forest info.
			string domain = null;
			Forest forest = user.GetForest();
			if (forest != null)
			{
				ForestInfo forestInfo = forest.CreateForestInfo();
				if (forestInfo.IsValid)
				{
					domain = forestInfo.DirectoryInfo.DomainName;
				}
			}

			// The user is marked as a console user before being passed as a one-row table to the
			// synchronization procedure.
			user.ConsoleUser = true;
			using (IDb db = DbHelper.Create())
			{
				db.ExecuteStoredProcedure("dbo.Sec_SynchronizeADUsers", new List<SystemUser> { user }.ToTable(DbSchema.ActiveDirectoryUsersTableType), domain, false);
			}

			return user;
		}

		bool ISystemUsersService.ValidateUser(SystemUser user, string password)
		{
			return base.ValidateUser(user, password);
		}

		List<SystemUser> ISystemUsersService.GetUsersByName(string name)
		{
			return base.GetUsersByName(name);
		}
	}
}
