/*
 * Runs the console log-on sequence. It finds users by name, narrows them to one, and may unlock an
 * administrator on a local request. It then checks roles and the password and marks the user
 * authenticated. The outcome is returned together with the candidate users, so an ambiguous name
 * can be retried with an id.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using EvneNo.Security;
using EvneNo.Unity;

namespace EvneNo.Console.Security
{
	public class Authenticator
	{
		private readonly bool isLocal;
		private readonly AuthProvider provider;

		public Authenticator(bool isLocal) : this(ServicesRegistry.AuthProvider, isLocal) { }

		public Authenticator(AuthProvider provider, bool isLocal)
		{
			if (provider == null)
			{
				throw new ArgumentNullException(nameof(provider));
			}

			this.provider = provider;
			this.isLocal = isLocal;
		}

		public event TypedEventHandler<Authenticator> AdminUnlock;

		public event TypedEventHandler<Authenticator> AdminResetPassword;

		/// <summary>
		/// First starts as Failed. Second stays null when no user matches, and holds every
		/// candidate when the name is ambiguous and no id is given.
		/// </summary>
		public Pair<LogOnResult, List<SystemUser>> LogOn(string userName, string password, bool remember, Guid? id = null)
		{
			var result = new Pair<LogOnResult, List<SystemUser>>();
			ISystemUsersService service = ServicesRegistry.SystemUsersService;
			List<SystemUser> users = service.GetUsersByName(userName);
			result.First = LogOnResult.Failed;
			if (users.IsEmpty())
			{
				return result;
			}

			result.Second = new List<SystemUser>();
			if (users.Count > 1)
			{
				// With an id, only the user with that id is kept, so an unknown id ends as Failed
				// with an empty list.
				if (id != null)
				{
					SystemUser item = users.FirstOrDefault(u => u.Id == id.Value);
					if (item != null)
					{
						result.Second.Add(item);
					}
				}
				else
				{
					foreach (SystemUser user in users)
					{
						Ldap.Forest forest = user.GetForest();
						// Ambiguous candidates are labelled by forest, or "Unknown Forest", so the
						// caller can show which one is which.
						user.Group = forest == null ? "Unknown Forest" : forest.Name;
						result.Second.Add(user);
					}
				}

				if (result.Second.Count != 1)
				{
					return result;
				}
			}
			else
			{
				result.Second.Add(users[0]);
			}

			SystemUser user2 = result.Second[0];
			// Short-circuiting means LockUser runs only for a locked user, on a local request, who
			// holds the admin role. The admin password is reset only after the unlock succeeds.
			if (user2.IsLocked && isLocal && provider.IsUserInAdminRole(user2.Id) && service.LockUser(user2.Id, false))
			{
				AdminUnlock.Call(this);
				if (user2.IsAdmin && service.ChangePassword(user2.Id, provider.AdministratorUserPassword, null))
				{
					AdminResetPassword.Call(this);
				}

				user2.IsLocked = false;
			}

			if (user2.IsLocked)
			{
				result.First = LogOnResult.Locked;
				return result;
			}

			// The role check runs before password validation. On success the user is authenticated
			// and the last log-on time recorded. Any failed check leaves the result as Failed.
			if (provider.IsUserInAnyRole(user2.Id) && service.ValidateUser(user2, password))
			{
				provider.Authenticate(user2.Id, remember);
				service.UpdateLastLogOnTime(user2.Id);
				result.First = LogOnResult.Success;
			}

			return result;
		}
	}
}
