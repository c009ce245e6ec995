using System;
using System.Runtime.Serialization;

namespace EvneNo.Console.Security
{
    /// <summary>Specifies which Console modules are licensed.</summary>
    [Flags]
    [DataContract(Namespace = "http://www.evneno.com")]
    [GenerateTypeScript("LicenseEnumsAuto", "Admin\\License")]
    public enum ConsoleModules
    {
        /// <summary>
        /// No module found in the license file
        /// </summary>
        [EnumMember]
        None = 0,

        /// <summary>
        /// Report Module
        /// </summary>
        [EnumMember]
        [LicenseModuleInfo]
        Reports = 1,

        /// <summary>
        /// Remediation Module
        /// </summary>
        [EnumMember]
        [LicenseModuleInfo]
        Remediation = 2,

        /// <summary>
        /// Policy Module
        /// </summary>
        [EnumMember]
        [LicenseModuleInfo]
        Policies = 4,

        /// <summary>
        /// UDT Module
        /// </summary>
        [EnumMember]
        [LicenseModuleInfo]
        Classification = 8,

        /// <summary>
        /// Workflow Module
        /// </summary>
        [EnumMember]
        [LicenseModuleInfo]
        Workflow = 16
    }
}
