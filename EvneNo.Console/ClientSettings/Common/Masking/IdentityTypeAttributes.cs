using System;
using EvneNo.Console.Endpoints;

namespace EvneNo.ClientSettings.Common.Masking
{
    /// <summary>A numeric id by which the endpoint clients report an identity type; a type may have several.</summary>
    [AttributeUsage(AttributeTargets.Field, AllowMultiple = true)]
    public sealed class IdentityTypeIdAttribute : Attribute
    {
        public IdentityTypeIdAttribute(int id)
        {
            Id = id;
        }

        public int Id { get; }
    }

    /// <summary>The identity type's stable GUID, how its matches are masked, and its short code.</summary>
    [AttributeUsage(AttributeTargets.Field)]
    public sealed class IdentityTypeConfigAttribute : Attribute
    {
        public IdentityTypeConfigAttribute(string guid, MaskType maskType, string code)
        {
            Guid = new Guid(guid);
            MaskType = maskType;
            Code = code;
        }

        public Guid Guid { get; }

        public MaskType MaskType { get; }

        public string Code { get; }

        /// <summary>Whether the type takes part in "any" searches.</summary>
        public bool IsAnyFind { get; set; }
    }
}
