using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace EvneNo.Data.SqlBuilder
{
    /// <summary>A join: <c>INNER|LEFT OUTER|RIGHT OUTER JOIN table [alias] ON conditions</c>.</summary>
    public class SqlJoin : SqlPart, ISqlJoin
    {
        public SqlJoin(SqlJoinType type, string tableName)
        {
            Type = type;
            TableName = tableName;
        }

        public SqlJoin(SqlJoinType type, string tableName, ISqlWhereClause condition)
            : this(type, tableName)
        {
            Conditions.Add(condition);
        }

        public SqlJoin(SqlJoinType type, string tableName, string primaryField, string foreignField)
            : this(type, tableName)
        {
            Conditions.Add(primaryField, SqlComparisonOperator.Equal, ValueMode.Field, foreignField);
        }

        public SqlJoin(string tableName, string primaryField, string foreignField)
            : this(SqlJoinType.Inner, tableName, primaryField, foreignField)
        {
        }

        public SqlJoin(DbTable table, SqlFieldName primaryField, SqlFieldName foreignField)
            : this(SqlJoinType.Inner, table.TableName, primaryField, foreignField)
        {
        }

        public SqlJoin(SqlJoinType type, DbTable table, SqlFieldName primaryField, SqlFieldName foreignField)
            : this(type, table.TableName, primaryField, foreignField)
        {
        }

        public SqlJoinType Type { get; set; }

        public string TableName { get; set; }

        public string TableAlias { get; set; }

        public SqlConditions Conditions { get; } = new SqlConditions();

        public override string Render(SqlRender render)
        {
            var kind = Type == SqlJoinType.Left ? "LEFT OUTER JOIN" : Type == SqlJoinType.Right ? "RIGHT OUTER JOIN" : "INNER JOIN";
            var on = render.Text(Conditions);
            return kind + " " + TableName + (string.IsNullOrEmpty(TableAlias) ? string.Empty : " " + TableAlias) + (on.Length > 0 ? " ON " + on : string.Empty);
        }
    }

    /// <summary>The common part of statements with joins and a WHERE.</summary>
    public abstract class SqlClauseWithWhere : SqlPart, ISqlClause
    {
        public List<ISqlJoin> Joins { get; } = new List<ISqlJoin>();

        public SqlConditions Where { get; set; } = new SqlConditions(SqlLogicalOperator.And, true);

        /// <summary>Rows the statement is limited to; 0 for all.</summary>
        public uint Top { get; set; }

        public bool IsTop => Top > 0;

        /// <summary>Limits each run to a batch of rows (Top); 0 takes the configured batch size.</summary>
        public void SetBatchSize(int batchSize = 0) => Top = (uint)(batchSize > 0 ? batchSize : SqlHelper.GetBatchSize());

        protected string RenderJoins(SqlRender render) => string.Concat(Joins.Select(j => " " + render.Text(j)));

        protected string RenderWhere(SqlRender render)
        {
            var where = render.Text(Where);
            return where.Length > 0 ? " WHERE " + where : string.Empty;
        }

        /// <summary>
        /// The WHERE of an UPDATE or DELETE of <paramref name="tableName"/>: with a row limit or joined
        /// tables it goes through the rowids of the rows it may touch.
        /// </summary>
        protected string RenderRowsWhere(SqlRender render, string tableName)
            => IsTop || Joins.Count > 0 ? " WHERE rowid IN (SELECT " + tableName + ".rowid FROM " + tableName + RenderJoins(render) + RenderWhere(render)
                + (IsTop ? " LIMIT " + Top : string.Empty) + ")" : RenderWhere(render);
    }

    /// <summary>The CTE a SELECT stands in: the first opens <c>WITH alias AS (...)</c>, the next add <c>, alias AS (...)</c>.</summary>
    public class CteInfo
    {
        public CteInfo(string alias, bool first = true)
        {
            Alias = alias;
            First = first;
        }

        public string Alias { get; set; }

        public bool First { get; set; }
    }

    /// <summary>
    /// <c>SELECT [DISTINCT] fields [INTO t] FROM source [alias] joins WHERE ... GROUP BY ... ORDER BY ... [LIMIT top]</c>.
    /// The source is a schema table, a table name, a function call or any FROM text.
    /// </summary>
    public class SqlSelect : SqlClauseWithWhere
    {
        public SqlSelect()
        {
        }

        public SqlSelect(string from)
        {
            From = from;
        }

        public SqlSelect(DbTable table)
            : this(table.TableName)
        {
        }

        public SqlSelect(SqlFuncCall call)
            : this(call.ToString())
        {
        }

        public string From { get; set; }

        public string FromAlias { get; set; }

        public List<SqlSelectField> Fields { get; } = new List<SqlSelectField>();

        public List<FieldOrder> Order { get; } = new List<FieldOrder>();

        public List<string> GroupBy { get; } = new List<string>();

        public bool Distinct { get; set; }

        /// <summary>Groups by every field that is not an aggregate, and by <see cref="GroupBy"/>.</summary>
        public bool AutoGroup { get; set; }

        public string IntoTable { get; set; }

        public CteInfo Cte { get; set; }

        /// <summary>Rows skipped before the <see cref="SqlClauseWithWhere.Top"/> rows (paging).</summary>
        public int Offset { get; set; }

        /// <summary>A table-valued function applied to each row (<c>CROSS APPLY</c>).</summary>
        public SqlFuncCall CrossApply { get; set; }

        /// <summary>The statement gives 1 when the select has a row, else 0.</summary>
        public bool Exists { get; set; }

        /// <summary>The select is limited to a page (<see cref="SqlClauseWithWhere.Top"/> rows after <see cref="Offset"/>).</summary>
        public bool IsPaging => IsTop;

        /// <summary>
        /// With fields named here, a page gives these fields and PagingRowNumber: the rows numbered in the select's order
        /// (DENSE_RANK under DISTINCT), cut to the page.
        /// </summary>
        public SqlPagingInfo Paging { get; } = new SqlPagingInfo();

        public SqlSelectField AddField(string field, string alias = null)
        {
            var result = new SqlSelectField(field, alias);
            Fields.Add(result);
            return result;
        }

        public SqlSelectField AddField(SqlFieldName field, string alias = null) => AddField(field.ToString(), alias);

        public void ReplaceField(int index, SqlSelectField field) => Fields[index] = field;

        public void RemoveField(SqlSelectField field) => Fields.Remove(field);

        /// <summary>Makes this select the rows of <paramref name="insert"/>.</summary>
        public void SetAsTableSource(SqlInsert insert) => insert.TableSource = this;

        public List<string> GetFieldsToGroup()
        {
            var result = Fields.Where(f => f.CanGroup).Select(f => f.GetProcessedField()).ToList();
            result.AddRange(GroupBy.Where(g => !result.Contains(g)));
            return result;
        }

        public override string Render(SqlRender render)
        {
            var page = IsPaging && Paging.Fields.Count > 0;
            var list = Fields.Select(render.Text).ToList();
            if (page)
            {
                list.Add(render.Text(new SqlRowNumberSelectField(Order, "PagingRowNumber") { RankingFunction = Distinct ? "DENSE_RANK" : "ROW_NUMBER" }));
            }
            var fields = list.Count == 0 ? "*" : string.Join(", ", list);
            var sql = "SELECT " + (Distinct ? "DISTINCT " : string.Empty) + fields;
            if (!string.IsNullOrEmpty(From))
            {
                sql += " FROM " + From + (string.IsNullOrEmpty(FromAlias) ? string.Empty : " " + FromAlias);
            }
            if (CrossApply != null)
            {
                sql += " CROSS APPLY " + render.Text(CrossApply);
            }
            sql += RenderJoins(render) + RenderWhere(render);
            var groups = AutoGroup ? GetFieldsToGroup() : GroupBy;
            if (groups.Count > 0)
            {
                sql += " GROUP BY " + string.Join(", ", groups);
            }
            if (page)
            {
                sql = "SELECT " + string.Join(", ", Paging.Fields) + " FROM (" + sql + ") WHERE PagingRowNumber > " + Offset +
                      " AND PagingRowNumber <= " + (Offset + Top) + " ORDER BY PagingRowNumber";
            }
            else if (Order.Count > 0)
            {
                sql += " ORDER BY " + string.Join(", ", Order);
            }
            if (IsTop && !page)
            {
                sql += " LIMIT " + Top + (Offset > 0 ? " OFFSET " + Offset : string.Empty);
            }
            if (Exists)
            {
                sql = "SELECT CASE WHEN EXISTS (" + sql + ") THEN 1 ELSE 0 END";
            }
            if (!string.IsNullOrEmpty(IntoTable))
            {
                // SQLite has no SELECT ... INTO: the rows make a new temporary table.
                sql = "CREATE TEMP TABLE " + IntoTable + " AS " + sql;
            }
            if (Cte != null)
            {
                sql = (Cte.First ? "WITH " : ", ") + Cte.Alias + " AS (" + sql + ")";
            }
            return sql;
        }
    }

    /// <summary>The fields a paged select gives (see <see cref="SqlSelect.Paging"/>).</summary>
    public class SqlPagingInfo
    {
        public List<string> Fields { get; } = new List<string>();

        public void AddField(string alias) => Fields.Add(alias);
    }

    /// <summary>A field of an INSERT or UPDATE with the value it takes.</summary>
    public class SqlInsertField
    {
        public SqlInsertField(string name, object value)
            : this(name, ValueMode.Value, value)
        {
        }

        public SqlInsertField(SqlFieldName name, object value)
            : this(name.FieldName, ValueMode.Value, value)
        {
        }

        public SqlInsertField(string name, ValueMode valueMode, object value)
        {
            Name = name;
            ValueMode = valueMode;
            Value = value;
        }

        public string Name { get; set; }

        public ValueMode ValueMode { get; set; }

        public object Value { get; set; }
    }

    /// <summary>
    /// <c>INSERT INTO table (fields) VALUES (...)</c>, or <c>... SELECT ...</c> with a table source;
    /// with <see cref="AddSelectId"/> it also returns the Id of the new row.
    /// </summary>
    public class SqlInsert : SqlPart, ISqlClause
    {
        public SqlInsert(string tableName)
        {
            TableName = tableName;
        }

        public SqlInsert(DbTable table, bool addSelectId = false)
            : this(table.TableName)
        {
            AddSelectId = addSelectId;
        }

        public SqlInsert(SqlTable table)
            : this(table.TableName)
        {
        }

        public string TableName { get; set; }

        public bool AddSelectId { get; set; }

        public SqlSelect TableSource { get; set; }

        public List<SqlInsertField> Fields { get; } = new List<SqlInsertField>();

        public SqlInsertField AddField(string name) => AddField(name, ValueMode.Verbatim, null);

        public SqlInsertField AddField(SqlFieldName name) => AddField(name.FieldName);

        public SqlInsertField AddField(string name, object value) => AddField(name, ValueMode.Value, value);

        public SqlInsertField AddField(SqlFieldName name, object value) => AddField(name.FieldName, ValueMode.Value, value);

        public SqlInsertField AddField(SqlFieldName name, ValueMode valueMode, object value) => AddField(name.FieldName, valueMode, value);

        public SqlInsertField AddField(string name, ValueMode valueMode, object value)
        {
            var field = new SqlInsertField(name, valueMode, value);
            Fields.Add(field);
            return field;
        }

        public override string Render(SqlRender render)
        {
            // Filled from a source with no fields named, the table takes the source's columns in order.
            var sql = "INSERT INTO " + TableName + (Fields.Count > 0 || TableSource == null ? " (" + string.Join(", ", Fields.Select(f => f.Name)) + ") " : " ");
            sql += TableSource != null ? render.Text(TableSource)
                : "VALUES (" + string.Join(", ", Fields.Select(f => render.Item(f.Value, f.ValueMode))) + ")";
            if (AddSelectId)
            {
                sql += ";\nSELECT [Id] FROM " + TableName + " WHERE rowid = last_insert_rowid()";
            }
            return sql;
        }
    }

    /// <summary><c>UPDATE table SET field = value, ... WHERE ...</c>.</summary>
    public class SqlUpdate : SqlClauseWithWhere
    {
        public SqlUpdate(string tableName)
        {
            TableName = tableName;
        }

        public SqlUpdate(DbTable table)
            : this(table.TableName)
        {
        }

        public string TableName { get; set; }

        public List<SqlInsertField> Fields { get; } = new List<SqlInsertField>();

        public SqlInsertField AddField(string name, object value) => AddField(name, ValueMode.Value, value);

        public SqlInsertField AddField(SqlFieldName name, object value) => AddField(name.FieldName, ValueMode.Value, value);

        public SqlInsertField AddField(SqlFieldName name, ValueMode valueMode, object value) => AddField(name.FieldName, valueMode, value);

        public SqlInsertField AddField(string name, ValueMode valueMode, object value)
        {
            var field = new SqlInsertField(name, valueMode, value);
            Fields.Add(field);
            return field;
        }

        public override string Render(SqlRender render)
        {
            return "UPDATE " + TableName + " SET " + string.Join(", ", Fields.Select(f => f.Name + " = " + render.Item(f.Value, f.ValueMode)))
                + RenderRowsWhere(render, TableName);
        }
    }

    /// <summary><c>DELETE FROM table WHERE ...</c>; with a batch size each run deletes at most that many rows.</summary>
    public class SqlDelete : SqlClauseWithWhere
    {
        public SqlDelete(string tableName)
        {
            TableName = tableName;
        }

        public SqlDelete(DbTable table)
            : this(table.TableName)
        {
        }

        public string TableName { get; set; }

        public SqlOutput Output { get; } = new SqlOutput();

        public override string Render(SqlRender render)
        {
            var rows = RenderRowsWhere(render, TableName);
            var sql = "DELETE FROM " + TableName + rows;
            if (Output.TargetTable != null)
            {
                var fields = string.Join(", ", Output.Fields);
                sql = "INSERT INTO " + Output.TargetTable.TableName + " (" + fields + ") SELECT " + fields + " FROM " + TableName + rows + ";\n" + sql;
            }
            return sql;
        }
    }

    /// <summary>Statements one after another; separated by semicolons, or run together as one statement.</summary>
    public class SqlStatementCollection : List<ISqlClause>, ISqlClause
    {
        readonly bool separate;

        public SqlStatementCollection(bool separateStatements)
        {
            separate = separateStatements;
        }

        /// <summary>Set where the collection stands inside another; SQLite has no statement blocks, so it renders the same.</summary>
        public bool Nested { get; set; }

        public string Render(SqlRender render) => string.Join(separate ? ";\n" : "\n", this.Select(render.Text).Where(s => !string.IsNullOrWhiteSpace(s)));

        public override string ToString() => Render(new SqlRender(false));

        /// <summary>The text of each statement, its values written as literals.</summary>
        public List<string> ToList() => this.Select(s => s.ToString()).ToList();
    }

    /// <summary>A column of a temporary table.</summary>
    public class SqlTableColumn
    {
        public SqlTableColumn(string name, SqlDbType type)
        {
            Name = name;
            Type = type;
        }

        public string Name { get; }

        public SqlDbType Type { get; }

        public bool PrimaryKey { get; set; }

        public string FullName => SqlHelper.GetSafeName(Name);
    }

    /// <summary>A table built for one batch.</summary>
    public abstract class SqlTable : SqlPart, ISqlClause
    {
        protected SqlTable(string name)
        {
            Name = name;
        }

        public string Name { get; }

        public abstract string TableName { get; }

        public List<SqlTableColumn> Columns { get; } = new List<SqlTableColumn>();

        public SqlTableColumn Add(SqlTableColumn column)
        {
            Columns.Add(column);
            return column;
        }

        /// <summary>The table with an alias; the alias is quoted, as a temporary table's name (#name) is no plain identifier.</summary>
        public string GetWithAlias(string alias = null) => TableName + (string.IsNullOrEmpty(alias) ? string.Empty : " " + SqlHelper.GetSafeName(alias));
    }

    /// <summary>A temporary table, <c>#name</c> (<c>##name</c> when global), created by this clause.</summary>
    public class SqlTempTable : SqlTable
    {
        readonly bool dropExisting;

        public SqlTempTable(string name, bool isGlobal = false, bool dropExisting = false)
            : base(GetTableName(name, isGlobal))
        {
            this.dropExisting = dropExisting;
        }

        public override string TableName => SqlHelper.GetSafeName(Name);

        public static string GetTableName(string name, bool isGlobal) => (isGlobal ? "##" : "#") + name;

        public static string GetDropStatement(string name) => "DROP TABLE IF EXISTS " + SqlHelper.GetSafeName(name);

        public override string Render(SqlRender render)
        {
            var keys = Columns.Where(c => c.PrimaryKey).Select(c => c.FullName).ToList();
            var columns = Columns.Select(c => c.FullName + " " + c.Type.ToString().ToUpperInvariant()).ToList();
            if (keys.Count > 0)
            {
                columns.Add("PRIMARY KEY (" + string.Join(", ", keys) + ")");
            }
            return (dropExisting ? GetDropStatement(Name) + ";\n" : string.Empty) + "CREATE TEMP TABLE " + TableName + " (" + string.Join(", ", columns) + ")";
        }
    }
}

namespace EvneNo.Data.SqlBuilder
{
    /// <summary>A table variable of a batch; here a temporary table of the same name.</summary>
    public class SqlTableVariable : SqlTempTable
    {
        public SqlTableVariable(string name) : base(name, false, true)
        {
        }
    }
}
