/*
 * Explicit values: Visible = 0, Hidden = 1 and Imported = 2.
 */
namespace EvneNo.Console.Workflow
{
    public enum MatchActionReasonType
    {
        Visible = 0,
        Hidden = 1,
        Imported = 2
    }
}
