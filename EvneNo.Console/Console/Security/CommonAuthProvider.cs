/*
 * Answers AuthProvider role checks through stored procedures. The role name is fixed as
 * "Administrator", while the admin user name and password are read from the global settings on
 * every access. RegisterForUnity installs a new instance as the container's AuthProvider.
 */
using System;
using Unity;
using EvneNo.Config;
using EvneNo.Console.Config;
using EvneNo.Data;
using EvneNo.Security;
using EvneNo.Unity;

namespace EvneNo.Console.Security
{
	public class CommonAuthProvider : AuthProvider
	{
		public static void RegisterForUnity()
		{
			EvneNo.Unity.UnityContainerProvider.Instance.RegisterInstance<AuthProvider>(new CommonAuthProvider());
		}

		protected override string AdministratorRoleName => "Administrator";

		protected override string AdministratorUserName => GlobalSettings.Current.Auth.AdminUserName;

		public override string AdministratorUserPassword => GlobalSettings.Current.Auth.AdminUserPassword;

		/// <summary>
		/// Resolves the current user through the users service and returns false when there is
		/// none.
		/// </summary>
		public override bool IsUserInRole(string roleName)
		{
			SystemUser user = ServicesRegistry.SystemUsersService.GetUser();
			if (user == null)
			{
				return false;
			}

			return IsUserInRole(user.Id, roleName);
		}

		public override bool IsUserInRole(Guid id, string roleName)
		{
			using (IDb db = DbHelper.Create())
			{
				// Each check opens its own connection and read-committed transaction. It passes
				// the current users service key along with the id.
				db.BeginTransaction(System.Data.IsolationLevel.ReadCommitted);
				var result = db.ExecuteStoredProcedureScalar<bool>("dbo.Sec_IsUserInRole", id, roleName, MembershipHelper.CurrentUsersServiceKey);
				db.CommitTransaction();
				return result;
			}
		}

		public override bool IsUserInAnyRole(Guid id)
		{
			using (IDb db = DbHelper.Create())
			{
				db.BeginTransaction(System.Data.IsolationLevel.ReadCommitted);
				// Uses the same pattern as the role check but without a role name.
				var result = db.ExecuteStoredProcedureScalar<bool>("dbo.Sec_IsUserInRoles", id, MembershipHelper.CurrentUsersServiceKey);
				db.CommitTransaction();
				return result;
			}
		}
	}
}
