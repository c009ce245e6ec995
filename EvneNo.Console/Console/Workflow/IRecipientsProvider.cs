/*
 * Adds GetRecipients, which takes any combination of AssignmentFlags bits and returns a list of
 * RecipientInfo, to the inherited user-specific flag.
 */
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;

namespace EvneNo.Console.Workflow
{
    public interface IRecipientsProvider : INotificationGenerationExtraDataProvider
    {
    	[SuppressMessage("Microsoft.Naming", "CA1726:UsePreferredTerms", MessageId = "flags")]
        List<RecipientInfo> GetRecipients(AssignmentFlags flags);
    }
}
