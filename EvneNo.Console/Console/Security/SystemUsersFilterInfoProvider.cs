/*
 * Declares the filters that can be applied to a system users table and maps each filter identifier
 * to that table's matching column. A static list fixes five filters and their value types.
 * GetFilterInfo parses the identifier into the enum and reads the same-named member from the table
 * through dynamic binding. ProcessFilterSql passes the where clause through without adding a
 * field, and CreateTablesHierarchy roots the hierarchy at the table.
 */
using System;
using System.Collections.Generic;

using EvneNo.Console.DataFiltering;
using EvneNo.Console.Endpoints;
using EvneNo.Console.Reports.Filtering;
using EvneNo.Data.SqlBuilder;

namespace EvneNo.Console.Security
{
    public class SystemUsersFilterInfoProvider: IFilterInfoProvider
    {
        /// <summary>
        /// Filter identifier strings are parsed against these member names, so renaming a member
        /// changes which identifiers are accepted.
        /// </summary>
        protected enum FilterId
        {
            Name,
            DisplayName,
            Email,
            LastLogOnTime,
            IsLoggedOn,
        }
        
        /// <summary>
        /// One shared list, so every instance's FilterConfig returns this same object and a change
        /// made through one provider is seen by all.
        /// </summary>
        private static readonly List<FilterConfigInfo> filterConfig = new List<FilterConfigInfo>
        {
            new FilterConfigInfo( new FilterItem( FilterItemType.String, FilterId.Name, "Name" ) ),
            new FilterConfigInfo( new FilterItem( FilterItemType.String, FilterId.DisplayName, "Display Name" ) ),
            new FilterConfigInfo( new FilterItem( FilterItemType.String, FilterId.Email, "Email" ) ),
            new FilterConfigInfo( new FilterItem( FilterItemType.Date, FilterId.LastLogOnTime, "Last Logon Time" ) ),
            new FilterConfigInfo( new FilterItem( FilterItemType.Bool, FilterId.IsLoggedOn, "Is Logged On" ) ),
        };

        /// <summary>
        /// Member lookups on this field bind at runtime, so the table must expose Name,
        /// DisplayName, Email, LastLogOnTime, IsLoggedOn and Id, or access fails when the member is
        /// read.
        /// </summary>
        private readonly dynamic dynamicTable;

        public SystemUsersFilterInfoProvider( Data.DbTableWithNameAndId table )
        {
            if( table == null )
                throw new ArgumentNullException( "table" );

            this.dynamicTable = table;
        }

        public List<FilterConfigInfo> FilterConfig
        {
            get { return SystemUsersFilterInfoProvider.filterConfig; }
        }

        public SqlFieldName GetFilterInfo( string id )
        {
            // For example, "Email" parses to FilterId.Email, and the switch returns the table's
            // Email member as the SQL field.
            switch( EnumUtility.Parse<FilterId>( id ) )
            {
                case FilterId.Name: 
                    return this.dynamicTable.Name;
                case FilterId.DisplayName: 
                    return this.dynamicTable.DisplayName;
                case FilterId.Email: 
                    return this.dynamicTable.Email;
                case FilterId.LastLogOnTime: 
                    return this.dynamicTable.LastLogOnTime;
                case FilterId.IsLoggedOn: 
                    return this.dynamicTable.IsLoggedOn;
                default:
                    throw new ApplicationException( "The filter ID value is invalid." );
            }
        }
        
        public Pair<ISqlWhereClause,SqlFieldName> ProcessFilterSql( IFilterCondition condition, 
            ISqlWhereClause clause, SqlStatementCollection statements )
        {
            if( condition == null )
                throw new ArgumentNullException( "condition" );

            // Returns the incoming clause unchanged and supplies no extra field.
            return new Pair<ISqlWhereClause, SqlFieldName>( clause, null );
        }

        public SqlTableInfoHierarchy CreateTablesHierarchy()
        {
            // The table itself is the root, with a single table info built from its Id member.
            return new SqlTableInfoHierarchy( 
                this.dynamicTable, new SqlTableInfo[]{ new SqlTableInfo( this.dynamicTable.Id ) } );
        }

    }
}
