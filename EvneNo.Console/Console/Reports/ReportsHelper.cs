/*
 * Static entry points for report work: getting the cached definition, creating an Engine on it,
 * checking report permissions and executing a report. LoadReportData generates SQL from the report
 * and runtime config, and runs it through a cancellable reader registered under the current or
 * config user. It turns each row into a row-values object, applying each visible column's
 * processor. It reads the total from a second result set when one exists.
 */
using System;
using System.Data;
using System.Data.Common;
using System.Linq;

using EvneNo.Console.Data;
using EvneNo.Console.Reports.Design;
using EvneNo.Console.Reports.Entities;
using EvneNo.Console.Security;
using EvneNo.Data;
using EvneNo.Security;

namespace EvneNo.Console.Reports
{
    public static class ReportsHelper
    {
        public static Definition GetDefinition()
        {
            // Shared across callers through the global cache for 30 minutes, so definition changes
            // appear only after the cached entry is replaced.
            return ServicesRegistry.Cache.GetGlobal("ReportsDefinition", () =>
                new CacheCreationResult<Definition>(Engine.LoadDefinition(), DateTime.Now.AddMinutes(30)));
        }

        public static Engine CreateEngine()
        {
            return new Engine(GetDefinition());
        }

        /// <summary>
        /// Delegates to the registered permissions provider with the report permission type; the
        /// outcome of a failed check is decided there.
        /// </summary>
        public static void VerifyPermissions(IDb db, Guid id, Guid? ownerId, BasicPermissions permissionNeeded)
        {
            ServicesRegistry.PermissionsProvider.VerifyUidPermissions(db, id, ownerId, PermissionType.Report, permissionNeeded);
        }

        /// <summary>
        /// Loads the data using the report definition and the runtime parameters for an available <see cref="ReportDefinition"/>.
        /// </summary>
        /// <param name="db">The database connection to use for commands execution.</param>
        /// <param name="config">The report configuration for the execution.</param>
        /// <param name="allowInsufficientPermissions">When explicitly set to <c>true</c>, the report data is returned even in the case of
        /// insufficient permissions. Defaults to <c>false</c>.</param>
        /// <returns>The data of the report.</returns>
        /// <exception cref="ArgumentNullException"><paramref name="db"/> or <paramref name="report"/> or <paramref name="config"/> is a <c>null</c> reference.</exception>
        public static PagedDataResult<RowValues> LoadReportData(IDb db,
                                                                ReportDefinition report,
                                                                RuntimeConfig config,
                                                                bool allowInsufficientPermissions,
                                                                Guid? cancellationToken = null,
                                                                bool handleLocationsPermissions = true)
        {
            return LoadReportData<RowValues>(db, report, config, allowInsufficientPermissions, cancellationToken, handleLocationsPermissions);
        }

        /// <summary>
        /// Returns null instead of data when the generated SQL is marked as lacking permissions and
        /// allowInsufficientPermissions is false.
        /// </summary>
        public static PagedDataResult<T> LoadReportData<T>(IDb db,
                                                           ReportDefinition report,
                                                           RuntimeConfig config,
                                                           bool allowInsufficientPermissions,
                                                           Guid? cancellationToken = null,
                                                           bool handleLocationsPermissions = true) where T : IRowValues, new()
        {
            if (db == null)
                throw new ArgumentNullException("db");

            if (report == null)
                throw new ArgumentNullException("report");

            if (config == null)
                throw new ArgumentNullException("config");

            // With paging, the count statement is appended after the select, which is why the
            // total is read from the next result set below.
            var sql = report.GenerateSql(config, config.HasPaging ? CountSqlPlacement.Append : CountSqlPlacement.None, handleLocationsPermissions);

            if (sql.InsufficientPermissions && !allowInsufficientPermissions)
                return null;

            var result = new PagedDataResult<T>();

            // Cancellation is registered under the system's current user id, falling back to the
            // config user's id when there is none.
            using (var readerWrapper = CancellableDatabaseQueries.RegisterReader(db.CreateReader(sql.Select, CommandBehavior.Default), cancellationToken, SystemUser.CurrentUserId ?? config.User.Id))
            {
                try
                {
                    var reader = readerWrapper.Object;
                    // Only visible columns map to SQL fields, so their count must equal the
                    // reader's field count; the i-th visible column takes the i-th field.
                    var columns = report.Columns.Where(c => !c.GetDesignedConfig().Hidden).ToList();
                    var colCount = reader.Reader.FieldCount;

                    if (columns.Count != colCount)
                        throw new ApplicationException("The visible columns count is different from the SQL fields count.");

                    // Processors are created once per column, not per row; a null entry means the
                    // value is stored unchanged.
                    var processors = columns.Select(c => c.GetField().Processor?.CreateDataProcessor()).ToList();

                    while (reader.Read())
                    {
                        var values = new T();

                        for (var i = 0; i < colCount; i++)
                        {
                            var value = reader.GetNValue(i);
                            var processor = processors[i];

                            if (processor != null)
                                value = processor.Process(value);

                            values.Add(columns[i], value);
                        }

                        result.Data.Add(values);
                    }

                    // Without a second result set the total falls back to the rows read, so 25
                    // rows and no count result give a Total of 25.
                    result.Total = reader.NextResult() && reader.Read() ? reader.GetInt(0) : result.Data.Count;
                }
                catch (DbException)
                {
                    // Database errors are handed to the wrapper before being rethrown.
                    readerWrapper.HandleException();
                    throw;
                }
            }

            return result;
        }
    }
}
