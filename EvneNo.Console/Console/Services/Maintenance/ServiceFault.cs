/*
 * Data contract fault under the Maintenance services XML namespace with no data members, so a
 * serialized instance carries only its type.
 */
namespace EvneNo.Console.Services.Maintenance
{
    using System;
    using System.Diagnostics.CodeAnalysis;
    using System.Runtime.Serialization;

#region ServiceFault

    [SuppressMessage( "Microsoft.Naming", "CA1724:TypeNamesShouldNotMatchNamespaces" )]
    [DataContract( Namespace = "http://www.evneno.com/Services/Maintenance" )]
    public class ServiceFault
    {
#region Constructors

        public ServiceFault()
        {
        }

#endregion
    }

#endregion
}
