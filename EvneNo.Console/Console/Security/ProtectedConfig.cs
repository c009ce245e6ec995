/*
 * Guards a feature with an optional permission. HasPermission passes when no permission is
 * required and otherwise checks the given collection, which must not be null.
 */
using System;

namespace EvneNo.Console.Security
{
	public class ProtectedConfig
	{
		public ProtectedConfig(Permission? permission)
		{
			Permission = permission;
		}

		public Permission? Permission { get; }

		public bool HasPermission(PermissionInfoCollection permissions)
		{
			if (permissions == null)
				throw new ArgumentNullException(nameof(permissions));

			if (Permission == null)
				return true;

			return permissions.Check(Permission.Value);
		}
	}
}
