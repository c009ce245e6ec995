/*
 * Names the groups that Permission members are placed in through their PermissionMetadata
 * argument. Every member except None has an EnumDisplay label and an argument-less
 * PermissionMetadata attribute. No Permission member uses None.
 */
namespace EvneNo.Console.Security
{
    public enum PermissionCategory
    {
        None,

        [EnumDisplay("Security Administration"), PermissionMetadata]
        Security,

        [EnumDisplay("Tags Editing"), PermissionMetadata]
        Tags,

        [EnumDisplay("Results"), PermissionMetadata]
        Results,

        [EnumDisplay("Logs"), PermissionMetadata]
        LogData,

        [EnumDisplay("Reports"), PermissionMetadata]
        Reports,

        [EnumDisplay("Service Jobs"), PermissionMetadata]
        ServiceTasks,

        [EnumDisplay("Various"), PermissionMetadata]
        Various
    }
}
