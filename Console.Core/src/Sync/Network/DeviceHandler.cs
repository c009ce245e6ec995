/*
 * Keeps a local SQLite log of network devices and their reports, and can mirror it into a device
 * list on the UI. InitViewControl loads all devices and reports once and hands them to the view
 * through its dispatcher. AddDevice, AddReport and UpdateReport then write each change to the
 * database and to the view or the device object. Each public database path runs between
 * ThreadLock.NetDB(true) and ThreadLock.NetDB(false). Any failed write rolls back, tells the user
 * and drops DB, so later calls skip the database and only update memory.
 */
using Console.Common.Database2;
using Console.Controls;
using Console.Core.Sync.SubControls;
using Console.Core.Sync.Tools;
using Console.Model;
using System;
using System.Data.Common;
using System.Linq;
using System.Text;
using System.Threading;
using System.Windows.Threading;

namespace Console.Core.Sync.Network
{
	/// <summary>
	/// DeviceInfo: DeviceID, SerialNum, IpAddress, LastConnected
	/// DeviceReports: ReportID, DeviceID, FileName, Message, TimeStamp
	/// </summary>
	internal class DeviceHandler : IDisposable
	{
		// Held as its WindowsBase base, so the handler also loads where WPF cannot (no list then).
		private DispatcherObject _viewControl;

		/// <summary>
		/// Table and column names are shared by schema creation in __Open__, the load queries and
		/// the write methods, so a rename here changes all of them together.
		/// </summary>
		public const string TBL_DEVICEINFO = "DeviceInfo";
		public const string COL_DEVICEID = "DeviceID";
		public const string COL_SERIALNUM = "SerialNum";
		public const string COL_IPADDRESS = "IpAddress";
		public const string COL_LASTCONNECT = "LastConnected";

		public const string TBL_DEVICEREPORT = "DeviceReports";
		public const string COL_REPORTID = "ReportID";
		public const string COL_FILENAME = "FileName";
		public const string COL_TIMESTAMP = "TimeStamp";
		public const string COL_MESSAGE = "Message";

		/// <summary>
		/// Null until __Open__ creates it, and null again after Dispose, the end of a load, or any
		/// failed Db* write. The Add and Update methods check for null and skip the database write
		/// when it is null.
		/// </summary>
		private SQLiteHandler DB { get; set; }
		/// <summary>
		/// Static, so once any handler has loaded the view, InitViewControl returns true at once
		/// for every instance.
		/// </summary>
		private static bool _intLoadDone = false;
		private bool _disposed = false;

		public DeviceHandler()
		{
		}

		public DeviceHandler(NetworkDeviceControl networkDeviceControl)
		{
			this._viewControl = networkDeviceControl;
		}

		/// <summary>
		/// The finalizer reuses Dispose. Dispose suppresses finalization, so a handler that was
		/// disposed explicitly never runs this.
		/// </summary>
		~DeviceHandler()
		{
			Dispose();
		}

		/// <summary>
		/// Takes the database lock before the _disposed check, so a Dispose that runs at the same
		/// time as a write waits for it. The finally block still marks the object disposed if
		/// closing throws.
		/// </summary>
		public void Dispose()
		{
			ThreadLock.NetDB(true);
			try
			{
				if (_disposed)
					return;
				DB?.Dispose();
			}
			catch { }//This method should not throw!
			finally
			{
				DB = null;
				GC.SuppressFinalize(this);//destructor will not be called - no deadlock
				_disposed = true;
				ThreadLock.NetDB(false);
			}
		}

		/// <summary>
		/// In synchronous mode it returns the load result, and errors propagate. In asynchronous
		/// mode it returns false at once, and progress and errors go to TaskReport.
		/// </summary>
		public bool InitViewControl(bool synchronous)
		{
			if (_intLoadDone)
				return true;
			if (synchronous)
				return __InitViewControl__(synchronous);
			// The load runs on a pool thread. That is why results reach the view through
			// Dispatcher.Invoke.
			ThreadPool.QueueUserWorkItem((x) =>
			{
				__InitViewControl__(synchronous);
			});
			return false;
		}

		private bool __InitViewControl__(bool synchronous)
		{
			DeviceCollection deviceColl;
			ThreadLock.NetDB(true);
			// Checked again after taking the lock, because two callers can both pass the unlocked
			// check in InitViewControl. The second caller then finds the flag set and does not
			// load twice.
			if (_intLoadDone)
			{
				ThreadLock.NetDB(false);
				return true;
			}
			try
			{
				if (!synchronous)
				{
					TaskReport.Begin("Initializing device view...");
				}
				deviceColl = new DeviceCollection();
				__Open__(true);

				StringBuilder sql = new StringBuilder("SELECT * FROM ");
				// Puts the devices connected most recently first.
				sql.Append(TBL_DEVICEINFO).Append(" ORDER BY datetime(").Append(COL_LASTCONNECT).Append(") DESC;");
				var iList = deviceColl.Devices;
				using (DbDataReader reader = DB.GetDataReader(sql.ToString()))
				{
					while (reader.Read())
					{
						Device device = new Device();
						// Columns are read by position, so this relies on DeviceInfo having the
						// column order that __Open__ creates: DeviceID, SerialNum, IpAddress,
						// LastConnected.
						device.DeviceID = reader.GetInt64(0);
						device.SerialNum = reader.GetString(1);
						device.IpAddr = reader.GetString(2);
						device.LastConnected = reader.GetString(3);
						iList.Add(device);
					}
				}
				if (iList.Count > 0)
				{
					sql.Length = 0;
					// Sorting by DeviceID groups each device's reports together, and ReportID DESC
					// puts its newest report first. Report[0] then holds the latest report, which
					// UpdateReport edits.
					sql.Append("SELECT * FROM ").Append(TBL_DEVICEREPORT).Append(" ORDER BY ").
						Append(COL_DEVICEID).Append(",").Append(COL_REPORTID).Append(" DESC;");
					using (DbDataReader reader = DB.GetDataReader(sql.ToString()))
					{
						Device device = null;
						while (reader.Read())
						{
							DeviceReport report = new DeviceReport();
							report.ReportID = reader.GetInt32(0);
							report.DeviceID = reader.GetInt64(1);
							report.FileName = reader.GetString(2);
							report.Message = reader.GetString(3);
							report.TimeStamp = reader.GetString(4);
							var id = report.DeviceID;
							// The device is looked up only when the DeviceID changes. For rows
							// with device 5, 5 and then 8, the list is searched twice, not three
							// times. Reports whose device is not in the list are dropped.
							if (device==null || device.DeviceID != id)
							{
								try
								{
									device = iList.FirstOrDefault(x => x.DeviceID == id);
								}
								catch
								{
									device = null;//ignore all
								}
							}
							if (device != null)
								device.Report.Add(report);
						}
					}
				}
				// Commits the transaction that __Open__ left open while it checked and created the
				// schema.
				DB.CommitAndDisposeTrans();
				// The device list goes to the view only after the transaction is committed. The
				// cast is needed because the field holds only the DispatcherObject base.
				_viewControl?.Dispatcher.Invoke((Action)(() =>
				{
					((NetworkDeviceControl)_viewControl).SetDeviceCollection(deviceColl);
				}), null);
				_intLoadDone = true;
				if (!synchronous)
				{
					TaskReport.DoneAppend("Done.");
				}
				return true;
			}
			catch (Exception ex)
			{
				// If DB is still null, for example because creating or opening the handler failed
				// in __Open__, this call itself throws from inside the catch.
				DB.RollbackAndDisposeTrans();
				if (synchronous)
					throw;
				TaskReport.AddItem("Could not load from network sync database.");
				TaskReport.Done("InitViewControl - " + ex.Message);
				return false;
			}
			finally
			{
				// Every load ends with the connection disposed. Later writes therefore need Open
				// to create it again.
				if (DB != null)
				{
					DB.Dispose();
					DB = null;
				}
				ThreadLock.NetDB(false);
			}
		}

		/// <summary>
		/// Returns true if either table exists and holds at least one row.
		/// </summary>
		public bool DeviceHistoryExits()
		{
			ThreadLock.NetDB(true);
			try
			{
				if (DB.TableExists(TBL_DEVICEINFO)&&DB.HasRows(TBL_DEVICEINFO))
					return true;
				if (DB.TableExists(TBL_DEVICEREPORT)&&DB.HasRows(TBL_DEVICEREPORT))
					return true;
				return false;
			}
			finally
			{
				ThreadLock.NetDB(false);
			}
		}

		public void DeleteDeviceHistory()
		{
			ThreadLock.NetDB(true);
			try
			{
				// Both tables are deleted in one transaction, so a failure leaves both of them in
				// place.
				DB.BeginTransaction();
				DB.DeleteTable(TBL_DEVICEINFO);
				DB.DeleteTable(TBL_DEVICEREPORT);
				DB.CommitAndDisposeTrans();
			}
			catch
			{
				DB.RollbackAndDisposeTrans();
				throw;
			}
			finally
			{
				ThreadLock.NetDB(false);
			}
		}

		/// <summary>
		/// Loads the view synchronously first. That load disposes its own connection, and then a
		/// fresh one is opened here under the lock and kept for later writes.
		/// </summary>
		public void Open(bool create)
		{
			bool locked = false;
			try
			{
				// This runs before the lock is taken, so locked stays false if it throws. The
				// finally block then does not release a lock that was never taken.
				InitViewControl(true);
				ThreadLock.NetDB(true);
				locked = true;
				__Open__(true);
				DB.CommitAndDisposeTrans();
				return;
			}
			catch (Exception ex)
			{
				DB?.RollbackAndDisposeTrans();
				// Any error other than DatabaseException is wrapped so that callers see a single
				// exception type. Only the message is kept.
				Exception eEx = ex as DatabaseException;
				if (eEx == null)
					eEx = new DatabaseException(ex.Message);
				if (DB != null)
				{
					DB.Dispose();
					DB = null;
				}
				throw eEx;
			}
			finally
			{
				if (locked)
					ThreadLock.NetDB(false);
			}
		}

		private void __Open__(bool create)
		{
			if (DB == null)
			{
				DB = new SQLiteHandler();
				DB.DataSource = Const.LISTENER_DB_FILE_PATH;
			}
			// Creates the database file if it is missing, before the connection is opened.
			if (!System.IO.File.Exists(DB.DataSource))
			{
				DB.CreateDB(false);
			}
			DB.Open();

			// When create is true, it returns with a transaction still open. The caller must
			// commit or roll it back.
			if (!create)
				return;

			DB.BeginTransaction(false);
			// If the table is missing any expected column, it is dropped and created again, and
			// its existing rows are lost.
			if (!DB.TableExists(TBL_DEVICEINFO, COL_DEVICEID, COL_SERIALNUM, COL_IPADDRESS, COL_LASTCONNECT))
			{
				DB.DeleteTable(TBL_DEVICEINFO);

				SQLiteTable tblDevice = new SQLiteTable(DB, TBL_DEVICEINFO);
				tblDevice.SetPrimaryKey(new SQLiteColumn(COL_DEVICEID, System.Data.DbType.Int64, false));
				tblDevice.Add(new SQLiteColumn(COL_SERIALNUM));
				tblDevice.Add(new SQLiteColumn(COL_IPADDRESS));
				tblDevice.Add(new SQLiteColumn(COL_LASTCONNECT, System.Data.DbType.DateTime));
				tblDevice.CreateTable();
				tblDevice.DropIndex("SerNumIndex");
			}

			if (!DB.TableExists(TBL_DEVICEREPORT, COL_REPORTID, COL_DEVICEID, COL_FILENAME, COL_MESSAGE, COL_TIMESTAMP))
			{
				DB.DeleteTable(TBL_DEVICEREPORT);

				SQLiteTable tblReport = new SQLiteTable(DB, TBL_DEVICEREPORT);
				tblReport.SetPrimaryKey(new SQLiteColumn(COL_REPORTID, System.Data.DbType.Int64, true));
				tblReport.Add(new SQLiteColumn(COL_DEVICEID, System.Data.DbType.Int64));
				tblReport.Add(new SQLiteColumn(COL_FILENAME));
				tblReport.Add(new SQLiteColumn(COL_MESSAGE));
				tblReport.Add(new SQLiteColumn(COL_TIMESTAMP, System.Data.DbType.DateTime));
				tblReport.CreateTable();
				// The index is dropped before it is created, so an index that already has this
				// name is replaced, not duplicated.
				tblReport.DropIndex("devIdIndex");
				tblReport.CreateIndex("devIdIndex", COL_DEVICEID);
			}
		}

		/// <summary>
		/// Closes the connection but keeps the DB object, so __Open__ can open it again.
		/// </summary>
		public void Close()
		{
			ThreadLock.NetDB(true);
			try
			{
				DB?.Close();
			}
			catch { }//This method should not throw!
			finally
			{
				ThreadLock.NetDB(false);
			}
		}

		/// <summary>
		/// The device is written to the database first, then passed by ref to the view, which may
		/// replace it. The returned device is the one the view holds.
		/// </summary>
		public Device AddDevice(string serialNum, string ipAddr, long mac)
		{
			ThreadLock.NetDB(true);
			try
			{
				Device device = new Device(serialNum, ipAddr, mac);
				if (DB != null)
					DbSetDevice(device);
				_viewControl?.Dispatcher.Invoke((Action)(() =>
				{
					((NetworkDeviceControl)_viewControl).AddDevice(ref device);
				}), null);
				return device;
			}
			finally
			{
				ThreadLock.NetDB(false);
			}
		}

		public void AddReport(Device device, string filename, string message)
		{
			ThreadLock.NetDB(true);
			try
			{
				// The report is stored before it is shown, so DbSetDeviceReport can first fill in
				// the ReportID that SQLite assigns.
				DeviceReport report = new DeviceReport(device.DeviceID, filename, message);
				if (DB != null)
					DbSetDeviceReport(report);
				// With no view attached, the report is inserted at index 0. This keeps the newest
				// report first, the same order the load builds.
				if (_viewControl == null)
					device.Report.Insert(0, report);
				else
					_viewControl.Dispatcher.Invoke((Action)(() =>
					{
						((NetworkDeviceControl)_viewControl).AddReport(device, report);
					}), null);
			}
			finally
			{
				ThreadLock.NetDB(false);
			}
		}

		public void UpdateReport(Device device, int statusCode, string filename, string message)
		{
			ThreadLock.NetDB(true);
			try
			{
				// A statusCode of 0 leaves the current status unchanged. If filename and message
				// are both null, no report is touched.
				if (statusCode != 0)
					device.StatusCode = statusCode;
				if (filename != null || message != null)
				{
					// Only the newest report, Report[0], is updated, and its timestamp is reset to
					// now.
					if (device.Report.Count > 0)
					{
						var report = device.Report[0];
						if (filename != null)
							report.FileName = filename;
						if (message != null)
							report.Message = message;
						report.TimeStamp = Device.DtNow();
						if (DB != null)
							DbUpdateDeviceReport(report, filename, message);
					}
				}
			}
			finally
			{
				ThreadLock.NetDB(false);
			}
		}

		/// <summary>
		/// Called after a failed write, just before DB is dropped. That is why it says logging
		/// stopped.
		/// </summary>
		private void NotifyUserDbError(string msg)
		{
			TaskReport.AddItem("Network device log error, logging stopped.");
			TaskReport.AddItem(msg);
			TaskReport.Show();
		}

		#region Device database functions
		/// <summary>
		/// guaranteed that DB != null
		/// </summary>
		/// <param name="report"></param>
		private void DbUpdateDeviceReport(DeviceReport report, string filename, string message)
		{
			// Any failure rolls back and disposes the connection. The calling method still
			// finishes its in-memory update.
			try
			{
				DB.BeginTransaction();
				StringBuilder sql = new StringBuilder("UPDATE ");
				sql.Append(TBL_DEVICEREPORT).Append(" SET ");
				// Each optional assignment ends with a comma, and TimeStamp is always appended
				// last, so the statement never ends in a stray comma. With only filename given, it
				// reads "SET FileName=<literal>,TimeStamp='...' WHERE ReportID=<id>".
				if (filename != null)
					sql.Append(COL_FILENAME).Append("=").Append(DbSafe.GetSafeStringLiteral(filename)).Append(",");
				if (message != null)
				{
					sql.Append(COL_MESSAGE).Append("=").Append(DbSafe.GetSafeStringLiteral(message)).Append(",");
				}
				sql.Append(COL_TIMESTAMP).Append("='").Append(report.TimeStamp).Append("' ");

				sql.Append("WHERE ").Append(COL_REPORTID).Append("=").Append(report.ReportID);
				if (DB.ExecuteNonQuery(sql.ToString()) < 0)
				{
					throw new Exception("Could not update device report for '" + report.FileName + "'");
				}
				DB.CommitAndDisposeTrans();
			}
			catch (Exception ex)
			{
				DB.RollbackAndDisposeTrans();
				NotifyUserDbError("DbUpdateDeviceReport - " + ex.Message);
				try
				{
					DB.Dispose();
				}
				catch { }
				finally
				{
					DB = null;
				}
			}
		}

		/// <summary>
		/// guaranteed that DB != null
		/// </summary>
		/// <param name="report"></param>
		private void DbSetDeviceReport(DeviceReport report)
		{
			try
			{
				DB.BeginTransaction();
				StringBuilder sql = new StringBuilder("INSERT INTO ");
				sql.Append(TBL_DEVICEREPORT).Append("(");
				sql.Append(COL_DEVICEID).Append(",");
				sql.Append(COL_FILENAME).Append(",");
				sql.Append(COL_MESSAGE).Append(",");
				sql.Append(COL_TIMESTAMP);
				sql.Append(") VALUES(");
				sql.Append(report.DeviceID).Append(",");
				sql.Append(DbSafe.GetSafeStringLiteral(report.FileName ?? string.Empty)).Append(",");
				sql.Append(DbSafe.GetSafeStringLiteral(report.Message)).Append(",'");
				sql.Append(report.TimeStamp).Append("');");

				// Exactly one row must be inserted. Any other count rolls back the insert.
				if (DB.ExecuteNonQuery(sql.ToString()) != 1)
				{
					throw new Exception("Could not insert device report for '" + report.FileName + "'");
				}
				// This reads the new row's key on the same connection inside the open transaction,
				// and the key becomes the report's ReportID.
				object res = DB.ExecuteScalar("SELECT last_insert_rowid()");
				report.ReportID = Convert.ToInt32(res);
				DB.CommitAndDisposeTrans();
			}
			catch (Exception ex)
			{
				DB.RollbackAndDisposeTrans();
				NotifyUserDbError("DbSetDeviceReport - " + ex.Message);
				try
				{
					DB.Dispose();
				}
				catch { }
				finally
				{
					DB = null;
				}
			}
		}

		/// <summary>
		/// guaranteed that DB != null
		/// </summary>
		/// <param name="device"></param>
		private void DbSetDevice(Device device)
		{
			try
			{
				string serialNum = device.SerialNum;
				string ipAddr = device.IpAddr;
				string ConnTime = device.LastConnected;
				long ID = device.DeviceID;

				DB.BeginTransaction();
				StringBuilder sql = new StringBuilder("SELECT EXISTS (SELECT 1 FROM ");
				sql.Append(TBL_DEVICEINFO).Append(" WHERE ").Append(COL_DEVICEID).Append("=").Append(ID).Append(");");
				// EXISTS returns 1 or 0. A row that already exists is updated in place, and
				// otherwise a new row is inserted with the given DeviceID.
				bool exists = DB.ExecuteScalar(sql.ToString()).ToString() == "1";
				sql.Length = 0;
				if (exists)
				{
					sql.Append("UPDATE ").Append(TBL_DEVICEINFO).Append(" SET ");
					sql.Append(COL_SERIALNUM).Append("=").Append(DbSafe.GetSafeStringLiteral(serialNum ?? string.Empty)).Append(",");
					sql.Append(COL_IPADDRESS).Append("=").Append(DbSafe.GetSafeStringLiteral(ipAddr ?? string.Empty)).Append(",");
					sql.Append(COL_LASTCONNECT).Append("='").Append(ConnTime).Append("' ");
					sql.Append("WHERE ").Append(COL_DEVICEID).Append("=").Append(ID).Append(";");
					// An UPDATE that matches no rows returns 0 and does not throw. Only a negative
					// result counts as failure.
					if (DB.ExecuteNonQuery(sql.ToString()) < 0)
					{
						throw new Exception("Could not update device sn(" + serialNum + "), ip(" + ipAddr + ")");
					}
				}
				else
				{
					sql.Append("INSERT INTO ").Append(TBL_DEVICEINFO).Append("(");
					sql.Append(COL_DEVICEID).Append(",");
					sql.Append(COL_SERIALNUM).Append(",");
					sql.Append(COL_IPADDRESS).Append(",");
					sql.Append(COL_LASTCONNECT).Append(") VALUES(");
					sql.Append(ID).Append(",");
					sql.Append(DbSafe.GetSafeStringLiteral(serialNum ?? string.Empty)).Append(",");
					sql.Append(DbSafe.GetSafeStringLiteral(ipAddr ?? string.Empty)).Append(",");
					sql.Append("'").Append(ConnTime).Append("');");
					if (DB.ExecuteNonQuery(sql.ToString()) != 1)
					{
						throw new Exception("Could not insert device sn(" + serialNum + "), ip(" + ipAddr + ")");
					}
				}
				sql.Length = 0;
				DB.CommitAndDisposeTrans();
			}
			catch (Exception ex)
			{
				// On failure the device is still returned and shown, but no later calls write to
				// the database until Open creates a new connection.
				DB.RollbackAndDisposeTrans();
				NotifyUserDbError("DbSetDevice - " + ex.Message);
				try
				{
					DB.Dispose();
				}
				catch { }
				finally
				{
					DB = null;
				}
			}
		}
		#endregion Device database functions
	}
}
