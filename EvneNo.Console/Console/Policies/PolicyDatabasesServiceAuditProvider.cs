using System.Collections.Generic;
using EvneNo.Data;
using EvneNo.Data.SqlBuilder;
using EvneNo.Console.Data;

namespace EvneNo.Console.Policies
{
    /// <summary>
    /// Audit text for database items: changes give no details and removals list no names.
    /// </summary>
    internal class PolicyDatabasesServiceAuditProvider: PolicyItemsServiceAuditProvider<DatabaseItem>
    {
		#region Methods...

        public override string DisplayName
        {
            get
            {
                return "Database";
            }
        }

        //********************************************************************
        ///	<summary>
        /// Builds a detailed information about an update
        ///	</summary>
        ///	<param name="original">
        ///     The original version of the item
        /// </param>
        ///	<param name="create">
        ///     Indicates if this is a new item
        /// </param>
        //********************************************************************
        public override string BuildDetails(IDb db, DatabaseItem item, DatabaseItem original, bool create)
        {
            // Empty details make the audit entry read only "Database Added" or "Database
            // Modified".
            return string.Empty;
        }

        public override string GenerateNames(IDb db, List<long> ids, PolicyItemsService<DatabaseItem> service)
        {
            // A null name list leaves removal entries without the trailing ": names" part.
            return null;
        }
		#endregion
    }
}
