/*
 * Holds the storage form of a notification: id, type, serialized text and associations. Built from
 * a notification, it serializes only when the edit state is not Existing, so an unchanged
 * notification leaves Definition null. IsNew is set only for the New state. Every constructor
 * starts Associations as an empty list, which LoadNotifications fills for email rows.
 */
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using EvneNo.Console.Security;

namespace EvneNo.Console.Workflow
{
    internal class NotificationDefinition
    {
        public NotificationDefinition()
        {
            Associations = new List<SecurityAssociation>();

        }
        public NotificationDefinition(BaseNotification notification)
        {
            if (notification == null)
                throw new System.ArgumentNullException("notification");

            Id = notification.Id;
            Type = notification.Type;
            var editState = notification.EditState;
            if (editState != NotificationEditState.Existing)
            {
                // Serialize strips Id and EditState from the text, so they are held only in the
                // fields of this object.
                Definition = notification.Serialize();
                IsNew = editState == NotificationEditState.New;
            }
            Associations = new List<SecurityAssociation>();
        }

        public NotificationDefinition(int id, NotificationType type, string definition)
        {
            Id = id;
            Type = type;
            Definition = definition;
            Associations = new List<SecurityAssociation>();
        }

        public int Id { get; set; }
        public NotificationType Type { get; set; }
        public string Definition { get; set; }
        [SuppressMessage("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode", Justification = "It is used when passing to SP in the table variable.")]
        public bool IsNew { get; private set; }
        public List<SecurityAssociation> Associations { get; private set; }
    }
}
