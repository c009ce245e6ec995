/*
 * Int markers for a permission value: 0 means absent and 1 means present.
 */
namespace EvneNo.Console.Security
{
    public static class PermissionsData
    {
        public const int NoPermission = 0;
        public const int HasPermission = 1;
    }
}
