using System;

namespace EvneNo.Console
{
    /// <summary>
    /// Hides potentialy sensitive data in logs.
    /// </summary>
    [AttributeUsage(AttributeTargets.Method | AttributeTargets.Parameter | AttributeTargets.ReturnValue, Inherited = false)]
    public sealed class SecureDataAttribute : Attribute
    {
        /// <summary>
        /// An empty list masks every member, as the summary below says.
        /// </summary>
        public SecureDataAttribute (params string[] members)
        {
            Members = members;
        }

        /// <summary>
        /// If not specified then all affected properties and fields are masked.
        /// </summary>
        public string[] Members { get; private set; }
    }
}
