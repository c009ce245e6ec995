using System;
using System.Collections.Generic;
using EvneNo.Data;
using EvneNo.Data.SqlBuilder;

namespace EvneNo.Console.Policies
{
    //********************************************************************
    /// <summary>
    /// Abstract base class for policy items services audits
    ///	</summary>
    //********************************************************************
    public abstract class PolicyItemsServiceAuditProvider<TItem>
        where TItem: PolicyBaseListItem
    {
		#region Fields...

        public const string FieldSeparator = " | ";

		#endregion

		#region Methods...

        public abstract string DisplayName { get; }

        //********************************************************************
        ///	<summary>
        /// Builds detailed information about an update
        ///	</summary>
        ///	<param name="original">
        ///     The original version of the item
        /// </param>
        ///	<param name="create">
        ///     Indicates if this is a new item
        /// </param>
        //********************************************************************
        public abstract string BuildDetails(IDb db, TItem item, TItem original, bool create);

        /// <summary>
        /// Overrides add the name as column 0 and any joins it needs; the base adds nothing.
        /// </summary>
        protected virtual void UpdateNamesSql(SqlSelect sql)
        {
        }
 
        protected virtual string ReadName(DataRowReader reader)
        {
            if (reader == null)
                throw new ArgumentNullException("reader");
            return reader.GetNString(0);
        }
        
        /// <summary>
        /// Returns the names of the given items joined with ", ". An empty id list still produces
        /// an IN clause.
        /// </summary>
        public virtual string GenerateNames(IDb db, List<long> ids, PolicyItemsService<TItem> service)
        {
            if (db == null)
                throw new ArgumentNullException("db");
            if (ids == null)
                throw new ArgumentNullException("ids");
            if (service == null)
                throw new ArgumentNullException("service");
            SqlSelect sql = new SqlSelect(service.PolicyItemTable);
            UpdateNamesSql(sql);
            sql.Where.Add(service.PolicyItemTable.Id, SqlComparisonOperator.In, ValueMode.Literal, ids);
            var list = new List<string>();
            using (DataRowReader reader = db.CreateReader(sql))
            {
                while (reader.Read()) list.Add(ReadName(reader));
            }
            return list.Join(", ");
        }

        /// <summary>
        /// Ordinal comparison: equal values give "Server: 'a'", different ones give "Server: 'a'
        /// -&gt; 'b'".
        /// </summary>
        protected string FormatAuditFieldChange(string fieldName, string originalValue, string newValue)
        {
            return 
                string.Compare(originalValue, newValue) == 0
                ? string.Format("{0}: '{1}'", fieldName, newValue)
                : string.Format("{0}: '{1}' -> '{2}'", fieldName, originalValue, newValue);
        }

        //********************************************************************
        ///	<summary>
        /// Returns the suffix for pluralization. This suffix determines how collection item type name
        /// would be pluralized in cases, when multiple items are updated at the same time.
        ///	</summary>
        //********************************************************************
        public virtual string GetDisplayNamePluralSuffix()
        {
            // Appended to DisplayName, e.g. "Database" becomes "Databases".
            return "s";
        }
		#endregion
    }
}
