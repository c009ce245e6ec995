/*
 * Describes a role as a data contract with id, name, owner, template flag and AD group and AD root
 * lists. The lists are stored as strings produced by ConversionHelper; the static converters and
 * the instance get/set methods connect the two forms when roles are read or written. IsAdmin is
 * computed from the name, and the CODE_ANALYSIS symbol keeps the SuppressMessage attribute in the
 * build.
 */
#define CODE_ANALYSIS

using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.Serialization;
using EvneNo.Security;

namespace EvneNo.Console.Security
{
    [DataContract( Namespace = "http://www.vendor.example" )]
    public class RoleInfo
    {
        public RoleInfo()
        {
        }

        public RoleInfo( string name )
        {
            this.Name = name;
        }

        public RoleInfo( Guid id, string name )
        {
            this.Id = id;
            this.Name = name;
        }

        [DataMember]
        public Guid Id { get; set; }

        public static List<RoleADGroup> ConvertStringToRoleADGroups( string value )
        {
            return ConversionHelper.GetObjectFromString<List<RoleADGroup>>( value );
        }

        public static String ConvertRoleADGroupsToString( List<RoleADGroup> value )
        {
            // A null or empty list becomes a null string instead of a serialized empty list.
            return value.IsEmpty() ? null : ConversionHelper.GetStringFromObject( value );
        }

        public static List<RoleADRoot> ConvertStringToADRoots( String value )
        {
            return ConversionHelper.GetObjectFromString<List<RoleADRoot>>( value );
        }

        public static String ConvertADRootsToString( List<RoleADRoot> value )
        {
            return value.IsEmpty() ? null : ConversionHelper.GetStringFromObject( value );
        }

        /// <summary>
        /// Used when reading role rows; AD groups and roots are set afterwards from their strings.
        /// </summary>
        public RoleInfo( Guid id, string name, Guid? ownerId, bool template, string ownerName )
        {
            this.Id = id;
            this.Name = name;
            this.OwnerId = ownerId;
            this.Template = template;
            this.OwnerName = ownerName;
        }

        [DataMember]
        public String Name { get; set; }
        [DataMember]
        public String OwnerName { get; set; }
        [DataMember]
        public List<RoleADGroup> ADGroups { get; set; }
        [DataMember]
        public List<RoleADRoot> ADRoots { get; set; }
        [DataMember]
        public bool Template { get; set; }
        [DataMember]
        public bool IsEditable { get; set; }
        
        /// <summary>
        /// Computed from Name on every read; the empty setter lets the property be a data member
        /// while discarding any incoming value.
        /// </summary>
        [SuppressMessage( "Microsoft.Usage", "CA1801:ReviewUnusedParameters", MessageId = "value", Justification = "Needed for serialization." )]
        [DataMember]
        public bool IsAdmin
        {
            get
            {
                return ServicesRegistry.AuthProvider.IsAdminRoleName( Name );
            }
            set
            {
            }
        }

        /// <summary>
        /// Not marked as a data member, so the owner id is left out of the data contract.
        /// </summary>
        public Guid? OwnerId { get; set; }

        public string GetADGroupsAsString()
        {
            return ConvertRoleADGroupsToString( this.ADGroups );
        }

        public void SetADGroupsFromString( string value )
        {
            this.ADGroups = ConvertStringToRoleADGroups( value );
        }

        public string GetADRootsAsString()
        {
            return ConvertADRootsToString( this.ADRoots );
        }

        public void SetADRootsFromString( String value )
        {
            this.ADRoots = ConvertStringToADRoots( value );
        }
    }
}
