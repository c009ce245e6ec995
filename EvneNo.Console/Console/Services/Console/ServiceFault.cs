/*
 * Data contract fault type with an empty XML namespace whose only serialized member is an
 * ErrorCode.
 */
namespace EvneNo.Console.Services.Console
{
    using System;
    using System.Diagnostics.CodeAnalysis;
    using System.Runtime.Serialization;

#region ServiceFault

    [SuppressMessage( "Microsoft.Naming", "CA1724:TypeNamesShouldNotMatchNamespaces" )]
    [DataContract( Namespace = "" )]
    public class ServiceFault
    {
#region Constructors

        /// <summary>
        /// Chains to the code constructor, so a fault built without arguments reports
        /// ErrorCode.Generic until Code is set.
        /// </summary>
        public ServiceFault()
            : this( ErrorCode.Generic )
        {
        }

        public ServiceFault( ErrorCode code )
        {
            this.Code = code;
        }

#endregion

#region Public Properties

        [DataMember]
        public ErrorCode Code { get; set; }

#endregion
    }

#endregion
}
