/*
 * A permissive IAuthorization. Check always returns true, CheckTag returns All, and Verify and
 * Invalidate do nothing. RegisterForUnity puts a new instance into the container as the
 * IAuthorization instance.
 */
using Unity;
using EvneNo.Unity;

namespace EvneNo.Console.Security
{
	public class AuthorizationMock : IAuthorization
	{
		public static AuthorizationMock RegisterForUnity()
		{
			var value = new AuthorizationMock();
			EvneNo.Unity.UnityContainerProvider.Instance.RegisterInstance<IAuthorization>(value);
			return value;
		}
		
		public AuthorizationMock()
		{
			Permissions = new PermissionInfoCollection();
		}

		public void Invalidate()
		{
		}

		public PermissionInfoCollection Permissions { get; set; }

		public virtual bool Check(Permission permission)
		{
			return true;
		}

		public virtual EndpointPermissions CheckTag(int permission)
		{
			return EndpointPermissions.All;
		}

		public void Verify(Permission permission)
		{
		}
	}
}
