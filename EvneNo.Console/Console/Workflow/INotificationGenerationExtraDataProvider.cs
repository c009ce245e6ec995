/*
 * A base contract with a single user-specific flag; IRecipientsProvider extends it.
 */
namespace EvneNo.Console.Workflow
{
    public interface INotificationGenerationExtraDataProvider
    {
        bool IsUserSpecific { get; }
    }
}
