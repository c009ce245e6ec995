/*
 * Data contract fault under the Management services XML namespace that serializes one ErrorCode
 * member.
 */
namespace EvneNo.Console.Services.Management
{
    using System;
    using System.Diagnostics.CodeAnalysis;
    using System.Runtime.Serialization;

#region ServiceFault

    [SuppressMessage( "Microsoft.Naming", "CA1724:TypeNamesShouldNotMatchNamespaces" )]
    [DataContract( Namespace = "http://www.evneno.com/Services/Management" )]
    public class ServiceFault
    {
#region Constructors

        public ServiceFault()
        {
            // Applies only to faults built in code, because DataContractSerializer does not run
            // constructors when deserializing.
            this.Code = ErrorCode.Generic;
        }

#endregion

#region Public Properties

        [DataMember]
        public ErrorCode Code { get; set; }

#endregion
    }

#endregion
}
