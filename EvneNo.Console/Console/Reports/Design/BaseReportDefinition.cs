/*
 * Holds a report's ordered column list and the SQL select it generates, keeping each column's
 * SqlField matched by index to a field of that select. Subclasses implement Generate and install a
 * select through ChangeSql, which gives each column its field and a positional alias f1, f2 and so
 * on. ApplyFilter adds the Filter conditions to the WHERE clause of MainSql. ConvertToCte turns
 * MainSql into a CTE named from the engine's counter, and TableName then returns that alias.
 * MainSql must be set before TableName, ApplyFilter or ConvertToCte is used.
 */
using EvneNo.Console.Reports.Entities;
using EvneNo.Console.Reports.Filtering;
using EvneNo.Data;
using EvneNo.Data.SqlBuilder;
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Runtime.Serialization;

namespace EvneNo.Console.Reports.Design
{
    [DataContract]
#pragma warning disable 659
    public abstract class BaseReportDefinition
#pragma warning restore 659
    {
        /// <summary>
        /// TableName reads this only when UseTempTable is on and MainSql has no CTE; if it is
        /// empty, TableName yields an empty string.
        /// </summary>
        protected string tempTableName;

        #region ctor

        /// <summary>
        /// Columns, ColumnFilter and Filter start non-null, so the add and filter methods need no
        /// null checks.
        /// </summary>
        protected BaseReportDefinition()
        {
            Columns = new List<ColumnConfig>();
            ColumnFilter = new FilterItemValueGroup();
            Filter = new FilterGroup();
        }

        /// <summary>
        /// Chains to this() so the collections exist before the engine is stored; the private
        /// setter fixes Engine for the life of the instance.
        /// </summary>
        protected BaseReportDefinition(Engine engine)
            : this()
        {
            if (engine == null) throw new ArgumentNullException("engine");

            Engine = engine;
        }

        #endregion

        #region array

        /// <summary>
        /// Report must be set before generation, because the column's SqlField setter and
        /// GenerateSqlField reach this report's MainSql through it. Order matters: the column at
        /// index i pairs with select field i and alias f(i+1).
        /// </summary>
        public void AddColumn(ColumnConfig column)
        {
            if (column == null) throw new ArgumentNullException("column");

            column.Report = this;
            Columns.Add(column);
        }

        public FieldColumnConfig AddColumn(Field field)
        {
            var column = new FieldColumnConfig(field);
            AddColumn(column);
            return column;
        }

        /// <summary>
        /// Wraps a column that may belong to another report; the wrapper's Report becomes this
        /// report, while the wrapped column keeps its own.
        /// </summary>
        public RefColumnConfig AddColumnRef(ColumnConfig column)
        {
            var jointColumn = new RefColumnConfig(column);
            AddColumn(jointColumn);
            return jointColumn;
        }

        #endregion

        #region props

        protected internal bool IsGenerated { get; protected set; }
        public bool UseTempTable { get; set; }
        public bool TempTableUsed { get; protected set; }

        public Engine Engine { get; private set; }

        private FilterGroup filter;

        public FilterGroup Filter
        {
            get { return filter; }
            // A null value is replaced by an empty group, so ApplyFilter can always call
            // CreateConditions.
            set { filter = value ?? new FilterGroup(); }
        }

        public FilterPolicy FilterPolicy { get; set; }

        public FilterItemValueGroup ColumnFilter { get; protected set; }

        [DataMember]
        public List<ColumnConfig> Columns { get; private set; }

        #endregion

        #region other

        internal virtual RuntimeConfig Config
        {
            get
            {
                return null;
            }
        }

        public virtual List<BaseReportDefinition> GetLinkedReports()
        {
            return new List<BaseReportDefinition>();
        }

        public virtual NamedElementCollection<Filter> GetFilters()
        {
            return new NamedElementCollection<Filter>();
        }

        #endregion

        #region sql

        internal abstract GenerationResult Generate(ReportDefinition parentReport);

        internal SqlSelect MainSql { get; private set; }

        internal string TableName
        {
            get
            {
                if (MainSql == null) throw new ApplicationException("The main SQL has not been set.");

                // A CTE alias wins. After ConvertToCte draws counter 3, this returns "t3".
                // Otherwise it returns the temp table name when enabled and non-empty, else an
                // empty string.
                return MainSql.Cte != null
                    ? MainSql.Cte.Alias
                    : (UseTempTable && !tempTableName.IsNullOrEmpty() ? tempTableName : string.Empty);
            }
        }

        /// <summary>
        /// Requires MainSql. SQL Server rejects ORDER BY inside a CTE unless TOP is used, so the
        /// order is cleared for non-TOP selects. The aliases are then reset to f1..fn so outer
        /// queries can refer to them.
        /// </summary>
        protected void ConvertToCte()
        {
            string alias = "t" + Engine.CurrentConfig.GetNextCteRef();

            MainSql.Cte = new CteInfo(alias, true);

            if (MainSql.Order.Count > 0)
            {
                if (!MainSql.IsTop) MainSql.Order.Clear();
            }

            RegenerateAliases();
        }

        internal void ChangeSql(SqlSelect sql)
        {
            MainSql = sql;

            // A field-less select is accepted as is and leaves the columns' fields untouched, so
            // the fields can be added afterwards. Otherwise the counts must match: 3 columns and 2
            // fields throws.
            if (sql.Fields.Count == 0) return;

            if (sql.Fields.Count != Columns.Count) throw new ApplicationException("The number of fields and columns do not match.");

            for (int i = 0; i < Columns.Count; i++)
                Columns[i].SqlField = sql.Fields[i];

            RegenerateAliases();
        }

        protected static string GetFieldAlias(int index)
        {
            // The guard keeps index + 1 from overflowing. Index 0 gives "f1".
            if (index >= int.MaxValue) throw new ArgumentOutOfRangeException("index");

            return "f" + (index + 1);
        }

        /// <summary>
        /// Every column must already have a SqlField or this throws; it overwrites any alias set by
        /// GenerateAlias.
        /// </summary>
        protected void RegenerateAliases()
        {
            for (int i = 0; i < Columns.Count; i++)
            {
                var alias = GetFieldAlias(i);

                var field = Columns[i].SqlField;
                if (field == null) throw new ApplicationException("The field is not set.");

                field.Alias = alias;
            }
        }

        internal void ApplyFilter()
        {
            // The conditions are built against the current MainSql; a null result adds nothing.
            var conditions = Filter.CreateConditions(new UpdateSqlConditionsCreator(Engine.CurrentConfig, MainSql));
            if (conditions != null) MainSql.Where.Add(conditions);
        }

        #endregion
    }
}
