namespace EvneNo.Console.Config
{
    using System;

    /// <summary>
    /// Marker attribute for properties that allows variable encryption.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    internal sealed class EncryptedConfigValueAttribute : Attribute
    {
    }
}
