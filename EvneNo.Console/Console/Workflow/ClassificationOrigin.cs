/*
 * Where a classification came from: Console = 0 or Client = 1.
 */
using System.Runtime.Serialization;

namespace EvneNo.Console.Workflow
{
    [DataContract(Namespace = "http://www.evneno.com")]
    public enum ClassificationOrigin
    {
        [EnumMember]
        Console = 0,
        [EnumMember]
        Client,
    }
}
