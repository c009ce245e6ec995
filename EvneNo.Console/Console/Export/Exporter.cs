/*
 * Runs report exports to CSV or PDF in one of three ways. A scheduled export is handed to the
 * scheduler. A synchronous export writes a temporary file and delivers it to destinations. A
 * background export is written by a worker while GetData reads it in chunks. The singleton tracks
 * background processors in a Guid-keyed dictionary guarded by its own lock. Each processor object
 * is also a monitor: readers wait on it and are pulsed, and ReaderWaiting marks that a reader is
 * waiting. Old extra-file records are purged before each export, done and idle processors are
 * evicted when a new one starts, and a finished or failed read removes its processor and file.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.IO;
using System.Linq;
using System.Threading;
using EvneNo.Console.Config;
using EvneNo.Console.Data;
using EvneNo.Console.Files;
using EvneNo.Console.Reports;
using EvneNo.Console.Reports.Design;
using EvneNo.Console.Reports.Filtering;
using EvneNo.Console.Security;
using EvneNo.Console.Services;
using EvneNo.Data;
using EvneNo.Data.SqlBuilder;

namespace EvneNo.Console.Export
{
	public sealed class Exporter
	{
		public static Exporter Instance { get; } = new Exporter();

        /// <summary>
        /// Holds background processors only, keyed by processor Id. Every access happens under lock
        /// (this.processors).
        /// </summary>
        private readonly Dictionary<Guid, ExportProcessor> processors = new Dictionary<Guid, ExportProcessor>();

        public static ExportConfiguration Settings => GlobalSettings.Current.Export;

        /// <summary>
        /// BeforeExport runs before the processor is built. The new processor Id is recorded as an
        /// Export extra file, which CleanUpExtraFilesData later ages out by
        /// Settings.TimeToKeepExportFile.
        /// </summary>
        private static ExportProcessor CreateExportProcessor(ExportConfig config, IThreadedProcessor threadedProcessor = null)
		{
			config.BeforeExport();

			var processor = new ExportProcessor(config, threadedProcessor);

			FilesStorageHelper.AddExtraFilesData(processor.Id, ExtraFileType.Export, null);

			return processor;
		}

		public static ExportResult Export(Guid id, RuntimeConfig config, ExportInfo info, ExportRequestParams requestParams, FilterItemValueGroup filter)
		{
			// Wraps the fixed filter in a lambda that ignores the loaded definition.
			return Export(id, config, info, requestParams, (ReportDefinition d) => filter, null);
		}

		public static ExportResult Export(Guid id, RuntimeConfig config, ExportInfo info, ExportRequestParams requestParams, Func<ReportDefinition, FilterItemValueGroup> getFilter, IThreadedProcessor processor = null)
		{
			if (info == null)
			{
				throw new ArgumentNullException(nameof(info));
			}

			if (requestParams == null)
			{
				throw new ArgumentNullException(nameof(requestParams));
			}

			ReportDefinition definition;
			ReportExportConfig exportConfig;

			// The definition, permission check and title are read in one ReadCommitted
			// transaction.
			using (var db = DbHelper.Create())
			{
				db.BeginTransaction(IsolationLevel.ReadCommitted, false);

				Guid? ownerId;
				definition = ReportsHelper.CreateEngine().LoadReport(db, id, out ownerId);

                exportConfig = new ReportExportConfig(config, definition);

                var reportQuery = new SqlSelect(DbSchema.Reports);
                reportQuery.AddField(DbSchema.Reports.Title);
                reportQuery.Where.Add(DbSchema.Reports.Id, SqlComparisonOperator.Equal, id.ToString());

                // The View permission is checked only when no threaded processor is supplied.
                if (processor == null)
                {
                    ReportsHelper.VerifyPermissions(db, id, ownerId, BasicPermissions.View);
                }

                // A null title falls back to "Report".
                exportConfig.Title = db.ExecuteNStringScalar(reportQuery) ?? "Report";

				db.CommitTransaction();
			}
            
            exportConfig.Mask = info.Mask;

            exportConfig.RequestParams = new DataRequestParams();
            
            // Only the Visible range copies paging. Visible and Filtered both apply the filter,
            // and any other range exports unpaged and unfiltered data.
            if(info.Range == DataRange.Visible)
            {
                exportConfig.RequestParams.SetPagingParams(requestParams);
            }

            exportConfig.RequestParams.Order = requestParams.GetSort();

            // An empty sort list is stored as null. Groups are always cleared.
            if (exportConfig.RequestParams.Order.Count == 0)
            {
                exportConfig.RequestParams.Order = null;
            }

            exportConfig.RequestParams.Groups = null;

			if (info.Range == DataRange.Visible || info.Range == DataRange.Filtered)
			{
                exportConfig.Filter = getFilter != null ? getFilter(definition) : null;
			}

			// Scheduled runs store the report id and a basic user with the config.
			if (info.IsScheduled)
			{
				exportConfig.ReportId = id;
				exportConfig.User = UserInfo.Create(UserInfoInitializeModes.Basic);
			}

            return Export(exportConfig, info, requestParams, processor);
        }

        public static ExportResult Export(ExportConfig config, ExportInfo info, ExportRequestParams requestParams, IThreadedProcessor processor = null)
        {
            if (config == null)
            {
                throw new ArgumentNullException(nameof(config));
            }

            if (info == null)
            {
                throw new ArgumentNullException(nameof(info));
            }

            if (requestParams == null)
            {
                throw new ArgumentNullException(nameof(requestParams));
            }

            // Stale export records are purged first on every path, including the scheduled path,
            // which produces no file.
            CleanUpExtraFilesData();

            config.Apply(info);

            if (!requestParams.ColumnsOrder.IsEmpty())
            {
                config.ColumnsOrder.AddRange(requestParams.ColumnsOrder);
            }

            // A scheduled export with no destinations returns null and schedules nothing.
            // Otherwise it needs ScheduleExport permission and returns an empty result.
            if (info.IsScheduled)
            {
                if (info.Destinations.IsEmpty())
                {
                    return null;
                }

                ServicesRegistry.Authorization.Verify(Permission.ScheduleExport);

                var data = new ExportReportContract(config)
                {
                    Destinations = info.Destinations
                };

                ServicesHelper.Schedule(data, info.Schedule, true);

                return new ExportResult();
            }

            // With a threaded processor, the export runs synchronously through the destinations
            // overload, and a false result becomes null.
            if (processor != null)
            {
                if (!Export(config, info.Destinations, processor))
                {
                    return null;
                }

                return new ExportResult();
            }

            var exportProcessor = CreateExportProcessor(config);

            // This is set before StartProcessor so the worker sees it.
            config.CalculateTotal = info.CalculateTotal;

            Instance.StartProcessor(exportProcessor, info.Destinations);

            // The checks run under the processor lock, so a total that is already set, or a
            // finished processor, is not waited for. Monitor.Wait releases the lock until a pulse
            // arrives.
            if (config.CalculateTotal)
            {
                lock (exportProcessor)
                {
                    if (!exportProcessor.IsDone)
                    {
                        if (!exportProcessor.TotalRows.HasValue)
                        {
                            Monitor.Wait(exportProcessor);
                        }
                    }
                }
            }

            return new ExportResult(exportProcessor);
        }

        /// <summary>
        /// Removes both the database record and the file on disk for the id.
        /// </summary>
        private static void RemoveFile(Guid id)
		{
            FilesStorageHelper.RemoveExtraFileData(id);

			CreateStorage().RemoveFile(id);
		}

		private static DiskFilesStorage CreateStorage() => new DiskFilesStorage(null);

		/// <summary>
		/// Runs the export on the caller's thread and never registers the processor in the
		/// dictionary. ReaderWaiting is set up front. The file is removed in finally whether
		/// delivery succeeds or throws.
		/// </summary>
		public static bool Export(ExportConfig config, List<IExportDestination> destinations, IThreadedProcessor processor = null)
		{
			if (config == null)
			{
				throw new ArgumentNullException(nameof(config));
			}

            if (destinations == null || destinations.Count == 0)
            {
                throw new ArgumentException("The destinations cannot be null or empty.", nameof(destinations));
            }

			CleanUpExtraFilesData();

			var exportProcessor = CreateExportProcessor(config, processor);
			exportProcessor.ReaderWaiting = true;

			try
			{
				using (var stream = CreateStorage().Open(exportProcessor.Id, FileMode.Create, FileAccess.ReadWrite, FileShare.Read))
				{
					var result = ExportCore(stream, exportProcessor, destinations, true);
					exportProcessor.SetDone(null);
					return result;
				}
			}
			finally
			{
				RemoveFile(exportProcessor.Id);
			}
		}

		/// <summary>
		/// The whole export is written to the stream before any delivery. If there are no
		/// destinations, or the processor was stopped, it returns true. With continueOnError and
		/// three destinations, for example, an exception from the second is logged, the third still
		/// runs and the result is false. A lone destination, or continueOnError false, rethrows the
		/// exception.
		/// </summary>
		private static bool ExportCore(Stream stream, ExportProcessor processor, List<IExportDestination> destinations, bool continueOnError)
		{
			IExporter exporter;

			switch (processor.Config.Format)
			{
				case OutputFormat.None:
					throw new ApplicationException("The export format is unspecified.");
				case OutputFormat.Excel:
					throw new NotSupportedException();
				case OutputFormat.Csv:
					exporter = new CsvExporter();
					break;
				case OutputFormat.Pdf:
					exporter = new PdfExporter();
					break;
				default:
					throw new ApplicationException("Unrecognized output format.");
			}

			exporter.Export(processor, stream);

			if (destinations.IsEmpty())
			{
				return true;
			}

			if (processor.IsStop)
			{
				return true;
			}

			var exportedData = new ExportedData(CreateStorage().GetPath(processor.Id), processor.Config.GetFileName(exporter), exporter.ContentType);

            exportedData.Name = ExportInfo.ApplyTimestampReplacement(exportedData.Name);

            var result = true;
			foreach (var destination in destinations)
			{
				if (destination == null)
				{
					continue;
				}

				if (processor.IsStop)
				{
					return true;
				}

				try
				{
					result &= destination.Export(exportedData);
				}
				catch (Exception e)
				{
					if (destinations.Count == 1 || !continueOnError)
					{
						throw;
					}
					else
					{
						ExceptionHelper.LogException(e);
						result = false;
					}
				}
			}

			return result;
		}

		/// <summary>
		/// Idle processors are chosen and removed under the dictionary lock. Their waiting readers
		/// are pulsed and their files deleted outside that lock.
		/// </summary>
		private void StartProcessor(ExportProcessor processor, List<IExportDestination> destinations)
		{
			List<ExportProcessor> idle;

			lock (this.processors)
			{
				// For example, at 12:00 with a 30-minute period the border is 11:30, so done
				// processors last accessed before 11:30 are evicted.
				var border = DateTime.Now - Settings.AllowedInactivityPeriod;

				idle = this.processors.Where(p => p.Value.IsDone && p.Value.LastAccess < border).Select(p => p.Value).ToList();

				foreach (var p in idle)
				{
					this.processors.Remove(p.Id);
				}

				this.processors[processor.Id] = processor;
			}

			foreach (var item in idle)
			{
				if (item.ReaderWaiting)
				{
					lock (item)
					{
						Monitor.Pulse(item);
					}
				}

				RemoveFile(item.Id);
			}
            
            var worker = new BackgroundWorker();

			// SetDone records any worker exception for GetData. A stopped processor is dropped at
			// once instead of waiting for idle eviction.
			worker.RunWorkerCompleted += (sender, args) =>
			{
				processor.SetDone(args.Error);

				if (processor.IsStop)
				{
					lock (this.processors)
					{
						this.processors.Remove(processor.Id);
					}

					RemoveFile(processor.Id);
				}

				worker.Dispose();
			};

			// A false result from ExportCore becomes an InformationException, which GetData
			// rethrows unwrapped.
			worker.DoWork += (sender, args) =>
			{
				bool result;

				using (var file = CreateStorage().Open(processor.Id, FileMode.Create, FileAccess.ReadWrite, FileShare.Read))
				using (var stream = new ExportStream(file, processor))
				{
					result = ExportCore(stream, processor, destinations, false);
					stream.Flush();
				}

				if (!result)
				{
					throw new InformationException("There was a problem with the export. Please review the application's error log in CAT.");
				}
			};

			worker.RunWorkerAsync();
		}

		/// <summary>
		/// Returns null when the id is not registered.
		/// </summary>
		private ExportProcessor GetProcessor(Guid id)
		{
			lock (this.processors)
			{
				return this.processors.TryGetValue(id, out var p) ? p : null;
			}
		}

		/// <summary>
		/// Applies the same purge to the local database and, when replication is enabled, to the
		/// remote database. Link records are kept for DaysToKeepExportLinkFile days, and export
		/// records for TimeToKeepExportFile.
		/// </summary>
		private static void CleanUpExtraFilesData()
        {
			Action<IDb> cleanUp = (currentDb) =>
			{
				FilesStorageHelper.CleanUpExtraFilesData(currentDb, ExtraFileType.ExportLink, TimeSpan.FromDays(Settings.DaysToKeepExportLinkFile));
				FilesStorageHelper.CleanUpExtraFilesData(currentDb, ExtraFileType.Export, Settings.TimeToKeepExportFile);
			};

			using (var db = DbHelper.Create())
			{
				cleanUp(db);
			}

            if (Replication.ReplicationSettings.Current.Replication.IsReplicationEnabled)
            {
                using (var replicationDb = DbHelper.CreateRemote())
                {
                    cleanUp(replicationDb);
                }
            }
        }

		/// <summary>
		/// With no offset, it waits once for progress and returns only WrittenRows. With an offset,
		/// it reads up to BufferSize bytes from that position, retrying up to MaxAttemptsToGetData
		/// times and waiting for a pulse between tries. It returns null once the export is done
		/// with nothing left to read, or when the processor is stopped.
		/// </summary>
		public Pair<byte[], long> GetData(Guid id, long? offset)
		{
			var offsetSpecified = offset != null;
			var processor = this.GetProcessor(id);

			if (processor == null)
			{
				throw new DataProcessingException("The export process was aborted.");
			}

			var failed = false;
			try
			{
				// FileShare.ReadWrite is needed because the worker still holds the file open for
				// writing.
				using (var stream = offsetSpecified ? CreateStorage().Open(id, FileMode.Open, FileAccess.Read, FileShare.ReadWrite) : null)
				{
					byte[] buffer;
					int attempts;

					if (offsetSpecified)
					{
						stream.Seek(offset.Value, SeekOrigin.Begin);
						buffer = new byte[Settings.BufferSize];

						attempts = Settings.MaxAttemptsToGetData;
					}
					else
					{
						buffer = null;
						attempts = 1;
					}

					lock (processor)
					{
						processor.ReaderWaiting = true;

						try
						{
							for (var i = 0; i < attempts; i++)
							{
								if (offsetSpecified)
								{
									var count = stream.Read(buffer, 0, buffer.Length);

									if (count > 0)
									{
										byte[] result;

										// For example, with a BufferSize of 65536 and 1000 bytes
										// read, a 1000-byte copy is returned.
										if (buffer.Length > count)
										{
											result = new byte[count];
											Array.Copy(buffer, result, count);
										}
										else
										{
											result = buffer;
										}

                                        return new Pair<byte[], long>(result, processor.WrittenRows);
									}
								}

								// Reaching done with no new bytes ends the stream. Setting failed
								// makes the finally block remove the processor and its file, even
								// when no error occurred.
								if (processor.IsDone)
								{
									failed = true;

									if (processor.Error != null)
									{
										if (processor.Error is InformationException)
										{
											throw processor.Error;
										}
										else
										{
											throw new DataProcessingException("Export failed.", processor.Error);
										}
									}

									return null;
								}

								Monitor.Wait(processor);

								if (processor.IsStop)
								{
									return null;
								}

								if (!offsetSpecified)
								{
                                    return new Pair<byte[], long>(null, processor.WrittenRows);
								}
							}

							// This is reached only when every attempt was woken without new data
							// and the processor was neither done nor stopped.
							throw new DataProcessingException("Export data could not be read.");
						}
						finally
						{
							// Reset under the lock whether the method returns or throws.
							processor.ReaderWaiting = false;
						}
					}
				}
			}
			catch
			{
				failed = true;
				throw;
			}
			finally
			{
				if (failed)
				{
					lock (this.processors)
					{
						this.processors.Remove(id);
					}

					RemoveFile(id);
				}
			}
		}
        
        /// <summary>
        /// If no background processor has this id, the id is passed on to cancel a running database
        /// query instead.
        /// </summary>
        public void Cancel(Guid id)
        {
            var processor = this.GetProcessor(id);

            if (processor != null)
            {
                processor.Cancel();
            }
            else
            {
                CancellableDatabaseQueries.CancelOperation(id);
            }
        }
	}
}
