using System.Runtime.Serialization;

namespace EvneNo.Console.Security
{
    /// <summary>
    /// Specifies the result of the license validation.
    /// </summary>
    [DataContract(Namespace = "http://www.evneno.com")]
    public enum LicenseValidationResult
    {
        /// <summary>
        /// No license uploaded.
        /// </summary>
        [EnumMember]
        [EnumDisplay("License Missing. Please upload a valid EvneNo license file.", true)]
        Missing = 0,

        /// <summary>
        /// License is valid.
        /// </summary>
        [EnumMember]
        [EnumDisplay("License is valid.", true)]
        Valid = 1,

        /// <summary>
        /// License is invalid.
        /// </summary>
        [EnumMember]
        [EnumDisplay("License Invalid. Please upload a valid EvneNo license file.", true)]
        Invalid = 2,

        /// <summary>
        /// License does not allow using the Console with this type license.
        /// </summary>
        [EnumMember]
        [EnumDisplay("License Restricts Console. Your current EvneNo license file does not include Console.", true)]
        Disallowed = 3,

        /// <summary>
        /// License has expired.
        /// </summary>
        [EnumMember]
        [EnumDisplay("License Expired. Please upload a new EvneNo license.", true)]
        Expired = 4,

        /// <summary>
        /// The license is not valid for the current edition of the console.
        /// </summary>
        [EnumMember]
        [EnumDisplay("The license is not valid for the current edition of the Console.", true)]
        InvalidVersion = 5
    }
}
