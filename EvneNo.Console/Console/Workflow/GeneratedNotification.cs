/*
 * Carries one generation result: the source notification's id, its partly processed copy (which
 * may be null), the recipient list and whether associations apply. Serialize yields null when
 * there is no copy.
 */
using System.Collections.Generic;

namespace EvneNo.Console.Workflow
{
    public class GeneratedNotification
    {
        public GeneratedNotification(BaseNotification originalNotification, BaseNotification definition, bool canHaveAssociations)
        {
            if (originalNotification == null)
                throw new System.ArgumentNullException("originalNotification");

            Id = originalNotification.Id;
            CanHaveAssociations = canHaveAssociations;
            Definition = definition;
            Recipients = new List<RecipientInfo>();
        }

        public int Id { get; private set; }
        public BaseNotification Definition { get; }
        public List<RecipientInfo> Recipients { get; set; }
        public bool CanHaveAssociations { get; private set; }

        public string Serialize()
        {
            return Definition?.Serialize();
        }
    }
}
