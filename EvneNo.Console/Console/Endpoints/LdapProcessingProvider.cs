/*
 * Keeps the database children of one parent in step with entries read from LDAP, with one provider
 * type per kind of child. Each provider is bound to a parent ID at construction and supplies four
 * pieces: a select of the current children, a delete plus one condition handed back through an out
 * parameter, a mapper from a reader row to an item, and an insert routine driven by stored
 * procedures. Endpoints are linked to a parent tag through the tags-endpoints table, while tags
 * are children through their ParentId column.
 */
namespace EvneNo.Console.Endpoints
{
    using System;
    using System.Collections.Generic;
    using EvneNo.Data;
    using EvneNo.Data.SqlBuilder;

    internal abstract class LdapProcessingProvider<T> where T : BaseLdapElement
    {
        /// <summary>
        /// The parent ID that every query and stored-procedure call of a subclass is scoped to; it
        /// is set once by the constructor.
        /// </summary>
        protected readonly int parentId;

        protected LdapProcessingProvider(int parentId)
        {
            this.parentId = parentId;
        }

        public abstract SqlSelect CreateSelectSql();

        /// <summary>
        /// Builds the delete statement and also returns, through the out parameter, one condition
        /// already added to its Where clause, so the caller holds a reference to it.
        /// </summary>
        public abstract SqlDelete CreateDeleteSql(out SqlCondition condition);

        public abstract void InsertEntries(IDb db, List<T> entries, IThreadedProcessor processor);

        /// <summary>
        /// Maps the current reader row to an item; both subclasses here return null for rows whose
        /// name is empty.
        /// </summary>
        public abstract T CreateItem(DataRowReader reader);
    }

    internal class EndpointLdapProcessingProvider : LdapProcessingProvider<LdapEndpoint>
    {
        public EndpointLdapProcessingProvider(int parentId) : base(parentId)
        {
        }

        public override SqlSelect CreateSelectSql()
        {
            SqlSelect select = new SqlSelect(EvneNo.Console.Data.DbSchema.Endpoints);
            select.AddField(EvneNo.Console.Data.DbSchema.Endpoints.Id);
            select.AddField(EvneNo.Console.Data.DbSchema.Endpoints.OriginalName);
            select.AddField(EvneNo.Console.Data.DbSchema.Endpoints.ActiveDirectoryId);
            select.AddField(EvneNo.Console.Data.DbSchema.Endpoints.ActiveDirectoryPath);
            // Endpoints belong to the parent through the tags-endpoints link table, so the join
            // plus the TagId filter selects just the endpoints linked to this tag.
            select.Joins.Add(new SqlJoin(EvneNo.Console.Data.DbSchema.TagsEndpoints, EvneNo.Console.Data.DbSchema.TagsEndpoints.EndpointId, EvneNo.Console.Data.DbSchema.Endpoints.Id));
            select.Where.Add(EvneNo.Console.Data.DbSchema.TagsEndpoints.TagId, SqlComparisonOperator.Equals, this.parentId);
            return select;
        }

        public override SqlDelete CreateDeleteSql(out SqlCondition condition)
        {
            SqlDelete delete = new SqlDelete(EvneNo.Console.Data.DbSchema.TagsEndpoints);
            delete.Where.Add(EvneNo.Console.Data.DbSchema.TagsEndpoints.TagId, SqlComparisonOperator.Equals, this.parentId);
            // The delete removes link rows, not endpoints; this IsNotNull condition on EndpointId
            // matches every link of the tag and is the one handed to the caller.
            condition = delete.Where.Add(EvneNo.Console.Data.DbSchema.TagsEndpoints.EndpointId, SqlComparisonOperator.IsNotNull, null);
            return delete;
        }

        public override LdapEndpoint CreateItem(DataRowReader reader)
        {
            if (reader == null)
            {
                throw new ArgumentNullException(nameof(reader));
            }

            // Column indexes follow the field order of CreateSelectSql: 0 Id, 1 OriginalName, 2
            // ActiveDirectoryId, 3 ActiveDirectoryPath.
            string name = reader.GetNString(1);

            if (StringUtility.IsNullOrEmpty(name))
            {
                return null;
            }

            return new LdapEndpoint
                {
                    Id = reader.GetInt(0),
                    Name = name,
                    ActiveDirectoryId = reader.GetNGuid(2),
                    ActiveDirectoryPath = reader.GetNString(3)
                };
        }

        public override void InsertEntries(IDb db, List<LdapEndpoint> entries, IThreadedProcessor processor)
        {
            if (db == null)
            {
                throw new ArgumentNullException(nameof(db));
            }

            if (entries == null)
			{
				throw new ArgumentNullException(nameof(entries));
			}
			
			if (processor == null)
			{
				throw new ArgumentNullException(nameof(processor));
			}
			
			// Checked once, before the loop and upward from the parent tag; the answer decides
			// which call path every entry takes.
			bool policiesOnParent = Policies.PolicyRecalculationHandler.HasTagPolicy(db, this.parentId, SearchDirections.Up);

			foreach (LdapEndpoint entry in entries)
			{
			    // Stopping is checked before each entry, and entries handled earlier stay
			    // committed because each one runs in its own transaction.
			    if (processor.IsStop)
			    {
			        return;
			    }
			    
			    db.BeginTransaction(System.Data.IsolationLevel.ReadCommitted, false);
				
				try
				{
					bool autoNameUpdate = (bool)Config.GlobalSettings.Current.Endpoints.AutoNameUpdate;
					
				    if (policiesOnParent)
                    {
                        List<int> policyEndpointIds = new List<int>();
                        
                        // With policies present, the procedure's result rows are endpoint IDs;
                        // they are collected fully and the reader disposed before SetHasPolicy
                        // reuses the same db.
                        using (DataRowReader reader = db.CreateReader("dbo.Data_EnsureEndpointInTag",
                            this.parentId, entry.Name, entry.OwnerId, entry.Email, entry.UpdateEmail, entry.ActiveDirectoryId, entry.ActiveDirectoryPath, autoNameUpdate))
                        {
                            while (reader.Read())
                            {
                                policyEndpointIds.Add(reader.GetInt(0));
                            }
                        }
                        
                        foreach (int endpointId in policyEndpointIds)
                        {
                            Policies.PolicyRecalculationHandler.SetHasPolicy(db, endpointId);
                        }
                    }
                    else
                    {
                        db.ExecuteStoredProcedure("dbo.Data_EnsureEndpointInTag",
                            this.parentId, entry.Name, entry.OwnerId, entry.Email, entry.UpdateEmail, entry.ActiveDirectoryId, entry.ActiveDirectoryPath, autoNameUpdate);
                    }
					
					db.CommitTransaction(true);
				}
				catch
				{
					// Any failure rolls back only the current entry and rethrows, which ends the
					// loop; entries already committed are kept.
					db.RollbackTransaction();
					throw;
				}
			}
        }
    }

    internal class TagLdapProcessingProvider : LdapProcessingProvider<LdapTag>
    {
        public TagLdapProcessingProvider(int parentId) : base(parentId)
        {
        }

        public override SqlSelect CreateSelectSql()
        {
            SqlSelect select = new SqlSelect(EvneNo.Console.Data.DbSchema.Tags);
            select.AddField(EvneNo.Console.Data.DbSchema.Tags.Id);
            select.AddField(EvneNo.Console.Data.DbSchema.Tags.Name);
            select.AddField(EvneNo.Console.Data.DbSchema.Tags.ActiveDirectoryId);
            select.Where.Add(EvneNo.Console.Data.DbSchema.Tags.ParentId, SqlComparisonOperator.Equals, this.parentId);
            return select;
        }

        public override SqlDelete CreateDeleteSql(out SqlCondition condition)
        {
            SqlDelete delete = new SqlDelete(EvneNo.Console.Data.DbSchema.Tags);
            // The only Where condition on this delete is this IsNotNull on Id, which on its own
            // matches every tag row; it is returned to the caller through the out parameter.
            condition = delete.Where.Add(EvneNo.Console.Data.DbSchema.Tags.Id, SqlComparisonOperator.IsNotNull, null);
            return delete;
        }

        public override LdapTag CreateItem(DataRowReader reader)
        {
            if (reader == null)
            {
                throw new ArgumentNullException(nameof(reader));
            }

            // Columns follow CreateSelectSql: 0 Id, 1 Name, 2 ActiveDirectoryId; an empty name
            // yields null.
            string name = reader.GetString(1);

            if (name.Length == 0)
            {
                return null;
            }

            return new LdapTag
            {
                Id = reader.GetInt(0),
                Name = name,
                ActiveDirectoryId = reader.GetNGuid(2)
            };
        }

        public override void InsertEntries(IDb db, List<LdapTag> entries, IThreadedProcessor processor)
        {
            if (db == null)
            {
                throw new ArgumentNullException(nameof(db));
            }

            if (entries == null)
            {
                throw new ArgumentNullException(nameof(entries));
            }

            if (processor == null)
            {
                throw new ArgumentNullException(nameof(processor));
            }

            foreach (LdapTag entry in entries)
            {
                if (processor.IsStop)
                {
                    return;
                }

                // No transaction wraps these calls; the scalar returned by the procedure is
                // written back into entry.Id, changing the caller's list in place.
                entry.Id = db.ExecuteStoredProcedureIntScalar("dbo.Data_EnsureTagInTag", entry.Id, this.parentId, entry.Name, entry.ActiveDirectoryId);
            }
        }
    }
}
