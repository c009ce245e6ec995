using System.Runtime.Serialization;

namespace EvneNo.Console.Security
{
    /// <summary>
    /// Evaluation State
    /// </summary>
    [DataContract(Namespace = "http://www.evneno.com")]
    [GenerateTypeScript("LicenseEnumsAuto", "Admin\\License")]
    public enum EvaluationState
    {
        /// <summary>
        /// None
        /// </summary>
        [EnumMember]
        None = 0,

        /// <summary>
        /// Initialized
        /// </summary>
        [EnumMember]
        Initialized = 1,

        /// <summary>
        /// Started
        /// </summary>
        [EnumMember]
        Started = 2,

        /// <summary>
        /// Count Calculated
        /// </summary>
        [EnumMember]
        Evaluated = 3
    }
}
