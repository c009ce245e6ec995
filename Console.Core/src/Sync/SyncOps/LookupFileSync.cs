/*
 * Converts a lookup source file, either an Excel workbook or a delimited text file, into a SQLite
 * database. It writes the database to a temporary file, indexes the key column(s), then moves it
 * over the app's stored lookup file and records the new columns and timestamps on the lookup
 * model. Import drives the whole flow: for an update it first compares the source file's times
 * with the stored update date and skips stale files. For a new import it resets field lookup
 * settings after user confirmation when columns change, and chooses a key field through
 * GetMatchFields. The _excel and _csv fields hold the active converter only while conversion runs,
 * so the cancel wrapper can stop it. BeginNewImport runs a new import on a background worker and
 * reports failure through LastErrorMsg rather than by throwing.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using System.IO;
using Console.Core.Database2;
using Console.Common.Database2;
using System.Data.SQLite;
using Console.Common;
using Console.Core.Sync.Tools;
using Console.Core.Sync.SubControls;

namespace Console.Core.Sync.SyncOps
{
    class LookupFileSync
    {
        /// <summary>
        /// Set only during the conversion step and cleared in its finally block; the cancel wrapper
        /// in Import calls Cancel on whichever of these two is non-null.
        /// </summary>
        ExcelHandler2 _excel;
        SQLiteFromDelimitedFile _csv;
        /// <summary>
        /// Assigned at the start of Import; GetMatchFields and GetLastUpdatedDate read it, so they
        /// depend on Import having set it first.
        /// </summary>
        Model.LookupFileEx m_lookupFile;

        public Model.LookupFileEx LookupFile { get { return m_lookupFile; } }
        
        public string LastErrorContext { get; set; }
        /// <summary>
        /// Cleared at the start of Import; BeginNewImport stores any exception message here,
        /// including the empty message used when the user declines the column-change prompt.
        /// </summary>
        public string LastErrorMsg { get; set; }
        
        /// <summary>
        /// Returns null on success or a short message when an update is skipped, and throws on any
        /// failure. The ref excel lets the caller keep and dispose the ExcelHandler2, which is
        /// created here if null. isNew selects a first import (true) or an update from UpdatePath
        /// (false).
        /// </summary>
        public string Import(Model.LookupFileEx lookupFile, string targetDir, ref ExcelHandler2 excel, bool isNew, Action ThrowIfCanceled_)
        {
            // Wraps the caller's cancel check so that, if it throws, any converter still held in
            // _excel or _csv is cancelled before the exception propagates.
            Action ThrowIfCanceled = () => {
                if (ThrowIfCanceled_ != null
                    && ThrowIfCanceled_ is Action)
                {
                    try
                    {
                        ThrowIfCanceled_();
                    }
                    catch
                    {
                        if (_excel != null)
                        {
                            _excel.Cancel();
                        }
                        if (_csv != null)
                        {
                            _csv.Cancel();
                        }

                        throw;
                    }
                }
            };

            // The parent app is required because field lookup settings and the app's lookup file
            // list are changed on it later.
            if (lookupFile.Parent == null)
            {
                throw new Exception("Import - Cannot sync lookup file with out assigned app");
            }

            LastErrorMsg = null;
            m_lookupFile = lookupFile;
            
            // targetDir is concatenated without a separator, so callers must pass it with a
            // trailing one.
            string sourceFile = m_lookupFile.UpdatePath + "\\" + m_lookupFile.UpdateFileName;
            // Conversion writes to a random name in targetDir so the existing lookup file stays
            // untouched until the new one is complete.
            string tempTarget = targetDir + Path.GetRandomFileName();           
            string targetFile = targetDir + m_lookupFile.RealFileName;

            if (!isNew)
            {
                var lastUpdatedDateTime = GetLastUpdatedDate();
                var fi = new FileInfo(sourceFile);
                if (!fi.Exists)
                {
                    return "No update found.";
                }

                var creationDateTime = fi.CreationTime;
                var updateDateTime = fi.LastWriteTime;
                // Skips only when the recorded update is later than both file times. Example: last
                // update 10:00, file created 08:00 and written 09:00 gives a skip, while a write
                // at 11:00 imports. With no parseable date the value is DateTime.MinValue, so
                // nothing is skipped.
                if (lastUpdatedDateTime > updateDateTime && lastUpdatedDateTime > creationDateTime)
                {
                    return "Ignoring old update file";    // already updated
                }
            }
            // Captured before conversion as a local-culture string; GetLastUpdatedDate later reads
            // it back with DateTime.Parse.
            var origStamp = DateTime.Now.ToString();

            try
            {
                if (m_lookupFile.Type == Console.Model.LookupType.XLS)
                {
                    if (excel == null)
                    {
                        excel = new ExcelHandler2();
                    }
                    
                    _excel = excel;

                    // Both converters build a table named "Lookup" in tempTarget, which the index
                    // and column steps below rely on.
                    excel.CreateSQLiteFromExcel(sourceFile, tempTarget, "Lookup",
                        m_lookupFile.Delimiter, m_lookupFile.FlagsExist(Console.Model.LookupFlags.Header_Equals_1st_Row)
                        , true, m_lookupFile.FlagsExist(Console.Model.LookupFlags.IllegalLeftQuote));
                }
                else if (m_lookupFile.Type == Model.LookupType.CSV)
                {
                    // Only the first character of Delimiter is used as the separator.
                    var csv = new SQLiteFromDelimitedFile(sourceFile, tempTarget, m_lookupFile.Delimiter[0],
                        "Lookup", m_lookupFile.FlagsExist(Console.Model.LookupFlags.Header_Equals_1st_Row)
                        , true, m_lookupFile.FlagsExist(Console.Model.LookupFlags.IllegalLeftQuote));
                    _csv = csv;
                    csv.Convert();                    
                }
                else
                {
                    throw new Exception("Unknown File type - no implementation.");
                }
            }
            catch
            {
                // A failed conversion leaves no partial temp file behind.
                if (File.Exists(tempTarget))
                {
                    File.Delete(tempTarget);
                }
                throw;
            }
            finally
            {
                // Cleared so the cancel wrapper no longer targets a converter once conversion has
                // ended, whether it succeeded or not.
                _excel = null;
                _csv = null;
            }

            SQLiteHandler database = new SQLiteHandler();
            try
            {
                ThrowIfCanceled();
                database.DataSource = tempTarget;
                var incomingColumns = GetIncomingColumns(database);
                string[] matchFields;
                // An update with changed columns is rejected outright, while a new import needs
                // the user's OK and then loses field settings tied to the old columns.
                if (ColumnsAreDifferent(m_lookupFile, incomingColumns))
                {
                    if (!isNew)
                    {
                        throw new Exception("Columns are different in new file.  Update skipped.");
                    }

                    ThrowIfCanceled();
                    if (VALBERIOMsgBox.Show("The file selected does not contain the same columns previously used.\r\n\r\n" +
                        "This will remove any lookup settings and properties for the current app and its fields.",
                        "Lookup File Change", MessageBoxButtons.OKCancel, MessageBoxIcon.Warning
                        , MessageBoxDefaultButton.Button2, false) != DialogResult.OK)
                    {
                        // An empty-message exception marks the user's refusal and ends the import
                        // like any other error.
                        throw new Exception("");
                    }


                    // old file is being updated to new columns, so clear existing fields
                    var fields = m_lookupFile.Parent.Fields7;
                    // Only fields bound to the lookup, as key field or editable lookup data, are
                    // reset to None with an empty value.
                    for (int i = 0; i < fields.Count; i++)
                    {
                        if (fields[i].DefaultValType == Console.Model.DefaultValType.LookupKeyField
                            || fields[i].DefaultValType == Console.Model.DefaultValType.EditLookupFileData)
                        {
                            fields[i].DefaultValType = Console.Model.DefaultValType.None;
                            fields[i].DefaultValue = "";
                        }
                    }

                }

                ThrowIfCanceled();
                if (!isNew)
                {
                    // An update indexes every column named by a key field's DefaultValue; a new
                    // import gets at most one column from GetMatchFields.
                    matchFields = m_lookupFile.Parent.Fields7.Where(x => x.DefaultValType == Model.DefaultValType.LookupKeyField).Select(x => x.DefaultValue).ToArray();
                }
                else
                {
                    matchFields = GetMatchFields(incomingColumns);
                }

                if (matchFields != null && matchFields.Length > 0)
                {
                    try
                    {
                        string indexName = "index_";
                        for (int i = 0; i < matchFields.Length; i++)
                        {
                            // Indexes are named index_0, index_1 and so on, one per match field,
                            // on the "Lookup" table.
                            database.CreateIndex("Lookup", indexName + i, matchFields[i]);
                        }
                    }
                    catch (Exception x)
                    {
                        string msg = "Could not create index:\r\n" + x.Message;
                        // A "no column named" error means a stored key column is absent from the
                        // new file, so guidance on deleting and re-importing replaces the raw
                        // message.
                        if (x.Message.Contains("no column named"))
                        {
                            msg = "Column names do not match previous columns names.\r\nIn 'Lookup Settings', 'Delete' the file first then 'Import'.\r\n\r\nError Detail:\r\n" + x.Message;
                        }
                        throw new Exception(msg);
                    }
                }

                // The connection is closed before the file is moved so the temp file can be
                // renamed.
                database.Close();

                ThrowIfCanceled();
                // Between the delete and the move no target file exists, so a failing move leaves
                // the app without a lookup file.
                if (File.Exists(targetFile))
                {
                    File.Delete(targetFile);
                }
                File.Move(tempTarget, targetFile);
                // A failure here is reported but does not stop the import; the file has already
                // been replaced.
                if (!m_lookupFile.SetColumnsFromArray(incomingColumns))
                {
                    VALBERIOMsgBox.ShowError("Cannot set Lookup File columns from empty list", "Lookup Error");
                }
                m_lookupFile.UpdateDate = origStamp;
                // A new import clears the update source and makes this file the app's only lookup
                // file.
                if (isNew)
                {
                    m_lookupFile.OrigDate = origStamp;
                    m_lookupFile.UpdateFileName = "";
                    m_lookupFile.UpdatePath = "";
                    var app = m_lookupFile.Parent;
                    app.RemoveAllLookupFiles();
                    app.AddLookupFile(m_lookupFile);
                }
                else if (string.IsNullOrEmpty(m_lookupFile.OrigDate))
                {
                    m_lookupFile.OrigDate = origStamp;
                }

            }
            catch
            {
                // On success the temp file has already been moved, so the finally block's delete
                // only acts after a failure.
                database.Close();
                throw;
            }
            finally
            {
                if (File.Exists(tempTarget))
                {
                    File.Delete(tempTarget);
                }
            }

            return null;
        }

        /// <summary>
        /// Keeps only the first field marked LookupKeyField and resets later ones. If none is
        /// marked, it promotes the first unassigned field; a blank key value takes the first
        /// incoming column. Example: fields A(None), B(Key), C(Key) keep B and reset C, returning
        /// B's value. Returns null when no field qualifies.
        /// </summary>
        private string[] GetMatchFields(List<string> incomingColumns)
        {
            var fields = m_lookupFile.Parent.Fields7;
            string[] matchFields = null;
            Model.FieldInfo f1stKeyField = null, fDupKeyField = null, fCurr;

            // attempt to fix bugged data (or at least prevent it)
            for (int i = 0; i < fields.Count; i++)
            {
                fCurr = fields[i];
                if (f1stKeyField == null)
                {
                    if (fCurr.DefaultValType == Model.DefaultValType.LookupKeyField)
                    {
                        f1stKeyField = fCurr;
                    }
                    else if (fDupKeyField == null && fCurr.DefaultValType == Model.DefaultValType.None)
                    {
                        fDupKeyField = fCurr;
                    }
                    continue;
                }
                if (fCurr.DefaultValType == Model.DefaultValType.LookupKeyField)
                {
                    fCurr.DefaultValType = Model.DefaultValType.None;
                    fCurr.DefaultValue = "";
                }
            }

            if (f1stKeyField == null
                && fDupKeyField != null)    // <-- if none are 'assigned', assign first 'unassigned' field
            {
                fDupKeyField.DefaultValType = Model.DefaultValType.LookupKeyField;
                fDupKeyField.DefaultValue = "";
                f1stKeyField = fDupKeyField;
            }

            // note: if nothing is 'assigned', nothing happens here
            if (f1stKeyField != null)
            {
                if (string.IsNullOrEmpty(f1stKeyField.DefaultValue.Trim()))
                {
                    f1stKeyField.DefaultValue = incomingColumns[0];
                }

                matchFields = new string[] { f1stKeyField.DefaultValue };
            }

            return matchFields;
        }

        /// <summary>
        /// Throws unless at least two columns exist; the first column is dropped, so
        /// ["x","Code","Name"] yields ["Code","Name"].
        /// </summary>
        static List<string> GetIncomingColumns(SQLiteHandler database)
        {
            var incomingColumns = database.GetColumnNames("Lookup");

            if (incomingColumns.Count < 2)
            {
                throw new Exception("Incoming file has no data");
            }

            incomingColumns.RemoveAt(0);    // remove leading column
            return incomingColumns;
        }

        /// <summary>
        /// Compares in order and case-sensitively, so [Code,Name] against [Name,Code] counts as
        /// different. A lookup file with no stored columns never counts as different.
        /// </summary>
        static bool ColumnsAreDifferent(Model.LookupFileEx lookupFile, List<string> incomingColumns)
        {
            var lkupColumns = lookupFile.GetColumnsAsArray();

            if (lkupColumns != null)
            {
                if (lkupColumns.Length == incomingColumns.Count)
                {
                    for (int i = 0; i < lkupColumns.Length; i++)
                    {
                        if (lkupColumns[i] != incomingColumns[i])
                        {
                            return true;
                        }
                    }
                }
                else
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Falls back from UpdateDate to OrigDate, then to DateTime.MinValue when neither parses.
        /// </summary>
        DateTime GetLastUpdatedDate()
        {
            try
            {
                return DateTime.Parse(m_lookupFile.UpdateDate);
            }
            catch
            {
                try
                {
                    // use orig date if no updated date...
                    return DateTime.Parse(m_lookupFile.OrigDate);
                }
                catch
                {
                    return DateTime.MinValue;
                }
            }
        }

        /// <summary>
        /// Disables controls and starts a task report whose cancel action sets stop. The worker's
        /// check then throws VALBERIOException at the next cancel point. Exceptions are captured
        /// into LastErrorMsg instead of escaping the worker, and the Excel handler is always
        /// disposed.
        /// </summary>
        internal static void BeginNewImport(Console.Model.LookupFileEx lookupFile, Action<object> EndImport)
        {
            DC.EnableControls(false, null);
            bool stop = false;
            TaskReport.Begin("Importing file...", () => stop = true);
            
            LookupFileSync syncOps = new LookupFileSync();
            Action<object> doWork_ = x =>
            {
                var syncOps_ = x as LookupFileSync;
                ExcelHandler2 excel = null;
                try
                {
                    syncOps_.Import(lookupFile, Console.Model.Const.APP_STORAGE_DIR ,
                            ref excel, true, () => {
                                if (stop)
                                { throw new VALBERIOException("Import Canceled."); }
                            });
                }
                catch (Exception excp) { syncOps_.LastErrorMsg = excp.Message; }
                finally
                {
                    if (excel != null)
                    {
                        excel.Dispose();
                    }
                }
            };

            // syncOps is passed to DoWork and arrives in doWork_ as x, which is where the import
            // runs.
            GHelp.DoWork(DC.Instance, doWork_, EndImport, syncOps);
        }
    }
}
