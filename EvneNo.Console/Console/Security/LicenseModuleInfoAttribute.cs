using System;

namespace EvneNo.Console.Security
{
    /// <summary>
    /// Ties a module to its key in the licence text (Code, the member name when empty) and to the
    /// editions that include it by default; IsSection marks a module that has a section of its own.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field)]
    public sealed class LicenseModuleInfoAttribute : Attribute
    {
        public LicenseModuleInfoAttribute() { }

        public LicenseModuleInfoAttribute(string code, LicenseEditions editions, LicenseModuleInfoGroupType group)
        {
            Code = code;
            Editions = editions;
            Group = group;
        }

        public string Code { get; set; }

        public LicenseEditions Editions { get; }

        public LicenseModuleInfoGroupType Group { get; }

        public bool IsSection { get; set; }
    }
}
