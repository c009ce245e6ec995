/*
 * Base for policy list items that carry a user and password, serialized as a data contract with
 * User and Password as XML attributes. Its PasswordHandler is created lazily from the item and its
 * CredentialsRequired value, which subclasses can override. Equality and hashing both use only
 * User and Password.
 */
using System;
using System.Runtime.Serialization;
using System.Xml.Serialization;
using EvneNo.Console.ComponentModel;
using EvneNo.Data;

namespace EvneNo.Console.Policies
{
    //********************************************************************
    /// <summary>
    /// Stores a basic policy items with login credentials (user/password)
    ///	</summary>
    //********************************************************************
    [DataContract(Namespace = WebServiceNames.Namespace)]
 	public class PolicyItemWithCredentials: PolicyBaseListItem, IElementWithPassword
    {
		#region Fields...

        /// <summary>
        /// Null until the handler is first read or assigned.
        /// </summary>
        private PasswordHandler passwordHandler;
        
        #endregion

		#region Methods...

        //********************************************************************
        ///	<summary>
        /// The password handler for protecting data
        ///	</summary>
        //********************************************************************
        [DataMember]
        [XmlIgnore]
        public PasswordHandler PasswordHandler
        {
            // Built on first read, with null as the second argument and the current
            // CredentialsRequired value; later overrides do not change a handler that already
            // exists.
            get { return passwordHandler ?? (passwordHandler = new PasswordHandler(this, null, CredentialsRequired)); }
            // Stores whatever the static SetValue of the PasswordHandler type returns for this
            // item and the given value.
            set { passwordHandler = PasswordHandler.SetValue(this, value); }
        }

        //********************************************************************
        ///	<summary>
        /// Indicates whether credentials are required
        ///	</summary>
        //********************************************************************
        public virtual bool CredentialsRequired
        {
            // Defaults to no credentials; subclasses return true to require them.
            get { return false; }
        }

        /// <summary>
        /// Items are equal when they are the same reference or when User and Password match by
        /// string equality. The id and other base fields are ignored.
        /// </summary>
        public bool Equals(PolicyItemWithCredentials other)
        {
            if (other == null) return false;
            if (ReferenceEquals(this, other))
            {
                return true;
            }
            return this.User == other.User && this.Password == other.Password;
        }
        
        public override int GetHashCode()
        {
            // XORs the hashes of the same two fields Equals compares, so equal items hash alike.
            return TypeHelper.CalculateHashCode(User) ^ TypeHelper.CalculateHashCode(Password);
        }
        
        //********************************************************************
        ///	<summary>
        /// Login user
        ///	</summary>
        //********************************************************************
 		[DataMember]
        [XmlAttribute]
        public string User { get; set; }

        //********************************************************************
        ///	<summary>
        /// Login password
        ///	</summary>
        //********************************************************************
 		[DataMember]
        [XmlAttribute]
        public string Password { get; set; }
        
        #endregion
    }
}
