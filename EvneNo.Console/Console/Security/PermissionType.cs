/*
 * A plain enum numbered in declaration order, from Code = 0 up to CustomType = 7.
 */
namespace EvneNo.Console.Security
{
    public enum PermissionType
    {
        Code,
        Tag,
        Endpoint,
        TagEdit,
        Report,
        Policy,
        PolicyList,
        CustomType
    }
}
