/*
 * Holds one message recipient. Email and DisplayName stay settable so GenerateNotification can
 * trim them, while user id, user name and endpoint id are fixed at construction.
 */
using System;

namespace EvneNo.Console.Workflow
{
    public class RecipientInfo
    {
        public RecipientInfo(string email, string displayName = null, Guid? userId = null, string userName = null, int? endpointId = null)
        {
            Email = email;
            DisplayName = displayName;
            UserId = userId;
            UserName = userName;
            EndpointId = endpointId;
        }

        public string Email { get; set; }
        public string DisplayName { get; set; }
        public Guid? UserId { get; }
        public string UserName { get; }
        public int? EndpointId { get; }
    }
}
