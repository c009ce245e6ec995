using System.Runtime.Serialization;

namespace EvneNo.Console.Security
{
    /// <summary>
    /// Evaluation Mode
    /// </summary>
    [DataContract(Namespace = "http://www.evneno.com")]
    [GenerateTypeScript("LicenseEnumsAuto", "Admin\\License")]
    public enum EvaluationMode
    {
        /// <summary>
        /// None
        /// </summary>
        [EnumMember]
        None = 0,

        /// <summary>
        /// Auto
        /// </summary>
        [EnumMember]
        Auto = 1,

        /// <summary>
        /// Manual
        /// </summary>
        [EnumMember]
        Manual = 2
    }
}
