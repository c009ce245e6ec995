/*
 * Manages the databases attached to a policy's lists by supplying the table, base query, row
 * mapping, edit procedure and audit provider that the generic PolicyItemsService base needs to run
 * Update and Remove. LoadData pages the items that belong to one policy by joining policy elements
 * of list type. GetBaseSql and CreatePolicyItem must agree on column order: Id at 0, Connection at
 * 1. Edits go through a stored procedure whose single result row the base Update reads as the item
 * id and its policy list id.
 */
using System;
using System.Collections.Generic;
using System.Data;
using EvneNo.Data;
using EvneNo.Data.SqlBuilder;
using EvneNo.Console.Data;

namespace EvneNo.Console.Policies
{
    public class PolicyDatabasesService: PolicyItemsService<DatabaseItem>, IPolicyDatabasesService
    {
      #region Methods...

        /// <summary>
        /// The base class filters on this table's Id column when it loads an item before editing
        /// it, and when it collects names for items being removed.
        /// </summary>
        public override DbTableWithId PolicyItemTable
        {
            get
            {
                return DbSchema.PolicyDatabases;
            }
        }

        //********************************************************************
        ///	<summary>
	    ///     Loads a paged list of databases associated with a policy
	    /// </summary>
	    ///	<param name="db">
	    ///     Database connection
	    /// </param>
	    ///	<param name="info">
	    ///     Information about the paged request
	    /// </param>
	    ///	<param name="policyId">
	    ///     Policy id
	    /// </param>
	    /// <returns>
	    ///  The requested page of databases
	    /// </returns>
	    //********************************************************************
        public PagedDataResult<DatabaseItem> LoadData(IDb db, DataRequestParams info, Guid policyId)
        {
            // Start from the base select so the columns match what CreatePolicyItem reads by
            // position.
            SqlSelect sql = GetBaseSql();
            // The join links each database row to its policy element through the policy list id;
            // with the two filters below it keeps only rows in lists that belong to policyId.
            sql.Joins.Add(
                new SqlJoin(
                    DbSchema.PolicyElements,
                    DbSchema.PolicyElements.ElementId,
                    DbSchema.PolicyDatabases.PolicyListId
                )
            );
            sql.Where.Add(
                DbSchema.PolicyElements.Type,
                SqlComparisonOperator.Equals,
                (int) PolicyElementType.PolicyList
            );
            sql.Where.Add(DbSchema.PolicyElements.PolicyId, SqlComparisonOperator.Equals, policyId.ToString());
            // DataHelper.LoadItems applies the paging in info, keyed on the Id column, and maps
            // each row through CreatePolicyItem.
            return DataHelper.LoadItems(db, info, sql, DbSchema.PolicyDatabases.Id, CreatePolicyItem);
        }

        /// <summary>
        /// A null id tells the procedure to insert, while an existing id updates that row. The base
        /// Update expects one row with the resulting id at column 0 and the policy list id at
        /// column 1, and throws if no row comes back or either value is null.
        /// </summary>
        public override DataRowReader CreateEditReader(IDb db, DatabaseItem item, Guid policyId, bool create)
        {
            if (db == null)
                throw new ArgumentNullException("db");
            if (item == null)
                throw new ArgumentNullException("item");
            return db.CreateReader(
                "dbo.Console_UpdatePolicyDatabase",
                CommandBehavior.SingleRow,
                    create ? (long?) null : item.Id,
                    policyId,
                    item.Connection,
                    DbHelper.DatabasePassword
                );
        }

        public override SqlSelect GetBaseSql()
        {
            SqlSelect sql = new SqlSelect(DbSchema.PolicyDatabases);
            sql.AddField(DbSchema.PolicyDatabases.Id);
            // The connection column is selected through a decrypt field aliased with its own field
            // name, so column 1 holds the readable text.
            sql.Fields.Add(new SqlDecryptSelectField(DbSchema.PolicyDatabases.Connection, DbSchema.PolicyDatabases.Connection.FieldName));
            return sql;
        }

        public override DatabaseItem CreatePolicyItem(DataRowReader reader)
        {
            if (reader == null)
                throw new ArgumentNullException("reader");
            return new DatabaseItem
                {
                    Id = reader.GetLong(0),
                    Connection = reader.GetString(1)
                };
        }

	    //********************************************************************
	    ///	<summary>
        /// Removes a list of databases from a policy list
	    ///	</summary>
	    ///	<param name="ids">
	    ///     The ids of the databases
	    /// </param>
	    ///	<param name="policyId">
	    ///     The id of the owning policy
	    /// </param>
	    //********************************************************************
        public void Remove(List<long> ids, Guid policyId)
        {
            // The base Remove checks permissions inside a serializable transaction, runs this
            // procedure, bumps the version of every policy list it returns and of the policy, and
            // writes an audit entry.
            Remove(ids, policyId, "dbo.Console_RemovePolicyDatabases");
        }

        /// <summary>
        /// This provider returns empty details and null names, so audit entries read only "Database
        /// Added" or "Database Modified", and "Databases Deleted" when more than one id is removed.
        /// </summary>
        protected override PolicyItemsServiceAuditProvider<DatabaseItem> CreateAuditProvider()
        {
            return new PolicyDatabasesServiceAuditProvider();
        }

      #endregion
    }
}
