using System;
using System.Runtime.Serialization;

namespace EvneNo.Console.Security
{
    /// <summary>
    /// License Edition
    /// </summary>
    [Flags]
    [DataContract(Namespace = "http://www.evneno.com")]
    [GenerateTypeScript("LicenseEnumsAuto", "Admin\\License")]
    public enum LicenseEditions
    {
        /// <summary>
        /// No edition found in the license file
        /// </summary>
        [EnumMember]
        None = 0,

        /// <summary>
        /// Free edition
        /// </summary>
        [EnumMember]
        Free = 0x1,

        /// <summary>
        /// Home edition
        /// </summary>
        [EnumMember]
        Home = 0x2,

        /// <summary>
        /// Professional edition
        /// </summary>
        [EnumMember]
        Professional = 0x4,

        /// <summary>
        /// Enterprise edition
        /// </summary>
        [EnumMember]
        Enterprise = 0x8,

        /// <summary>
        /// Mac edition
        /// </summary>
        [EnumMember]
        Mac = 0x10,

        /// <summary>
        /// Linux edition
        /// </summary>
        [EnumMember]
        Linux = 0x20,

        /// <summary>
        /// Other edition
        /// </summary>
        [EnumMember]
        Other = 0x40,

        /// <summary>
        /// Evaluation edition
        /// </summary>
        [EnumMember]
        Evaluation = 0x80,

        /// <summary>
        /// Special edition - all is licensed
        /// </summary>
        [EnumMember]
        All = 0x100
    }
}
