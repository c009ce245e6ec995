/*
 * Holds two plain data types for the Endpoints area: a base element with an optional numeric id, a
 * name and an optional directory Guid, and an address record whose text form depends on whether it
 * is an IP or a MAC address.
 */
using System;

namespace EvneNo.Console.Endpoints
{
    /// <summary>
    /// The base class for some details inside Endpoints subproject.
    /// </summary>
    public class BaseLdapElement
    {
        public BaseLdapElement()
        {
        }

        public BaseLdapElement(int? id, string name)
        {
            Id = id;
            Name = name;
        }

        public int? Id { get; set; }
        
        public string Name { get; set; }

        public Guid? ActiveDirectoryId { get; set; }
    }

    public class EndpointAddressData
    {
        /// <summary>
        /// Only the address kind is set here; Id, Address and the flags keep their defaults until
        /// assigned through the setters.
        /// </summary>
        public EndpointAddressData(bool isIP)
        {
            this.isIP = isIP;
        }

        public EndpointAddressData(int id, byte[] address, bool isDefault, bool isAuto, bool isIP)
        {
            Id = id;
            Address = address;
            IsDefault = isDefault;
            IsAuto = isAuto;
            this.isIP = isIP;
        }

        /// <summary>
        /// The kind chosen at construction decides the formatter, so the same Address bytes print
        /// as an IP address when isIP is true and as a MAC address otherwise.
        /// </summary>
        public override string ToString()
        {
            if (this.isIP)
            {
                return ConversionHelper.IPAddressToString(Address);
            }
            else
            {
                return ConversionHelper.MacAddressToString(Address);
            }
        }

        public int Id { get; set; }

        public byte[] Address { get; set; }

        public bool IsDefault { get; set; }

        public bool IsAuto { get; set; }

        /// <summary>
        /// Readonly and set only by the constructors, so an instance cannot switch between IP and
        /// MAC formatting after creation.
        /// </summary>
        private readonly bool isIP;
    }
}
