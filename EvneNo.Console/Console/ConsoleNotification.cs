/*
 * Data contract carrying a titled message and whether it reports an error; all three properties
 * are serialized.
 */
using System.Runtime.Serialization;

namespace EvneNo.Console
{
    [DataContract(Namespace = "http://www.evneno.com")]
    public class ConsoleNotification
    {
        /// <summary>
        /// Used when properties are filled in afterwards; IsError then stays false.
        /// </summary>
        public ConsoleNotification ()
        {
        }

        public ConsoleNotification (string title, string message, bool isError = false)
        {
            Title = title;
            Message = message;
            IsError = isError;
        }

        [DataMember]
        public string Title { get; set; }
        [DataMember]
        public string Message { get; set; }
        [DataMember]
        public bool IsError { get; set; }
    }
}
