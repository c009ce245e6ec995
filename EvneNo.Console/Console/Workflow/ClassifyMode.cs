/*
 * A data-contract enum with UseConsole = 0, then UseClient and Merge. It is also tagged with
 * GenerateTypeScript, which passes a target name and a folder.
 */
using System.Runtime.Serialization;

namespace EvneNo.Console.Workflow
{
    [GenerateTypeScript("ApplicationSettingsEnumsAuto", @"Admin\ApplicationSettings")]
    [DataContract(Namespace = "http://www.evneno.com")]
    public enum ClassifyMode
    {
        [EnumMember]
        UseConsole = 0,
        [EnumMember]
        UseClient,
        [EnumMember]
        Merge
    }
}
