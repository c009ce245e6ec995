/*
 * Base type for tasks the service can schedule and run, stored as data-contract XML. Saving goes
 * through BeforeSave, which clears the options' Information and encrypts with the given password
 * or the database password. Loading goes through AfterLoad, which decrypts and re-initializes the
 * options. Serialize only saves; UpdateDefinition saves, writes the definition column, and then
 * always restores the decrypted state. Subclasses supply HasDefinition, Info, Process, the Encrypt
 * and Decrypt hooks, and CreateTaskOptions.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.Serialization;
using System.Xml.Serialization;
using EvneNo.Console.Data;
using EvneNo.Console.DataFiltering;
using EvneNo.Console.Endpoints;
using EvneNo.Console.Logging;
using EvneNo.Console.Replication;
using EvneNo.Console.Security;
using EvneNo.Data;
using EvneNo.Data.SqlBuilder;
using EvneNo.Scheduling;
using EvneNo.Serialization;

namespace EvneNo.Console.ServiceTasks
{
    /// <summary>
    /// Task that may be scheduled by the user.
    /// </summary>
    [DataContract(Namespace = "http://www.evneno.com")]
    public class ServiceTask
    {
        /// <summary>
        /// Returns null for null XML. Only tasks whose HasDefinition is true are decrypted and have
        /// their options initialized after reading.
        /// </summary>
        public static T Deserialize<T>(string xml, string password = null) where T: ServiceTask
        {
            if (xml == null)
            {
                return null;
            }

            var result = new XmlDataContractSerializer<T>().Read(xml);

            if (result != null && result.HasDefinition)
            {
                result.AfterLoad(password);
            }

            return result;
        }

        public ServiceTask(ServiceTaskTypes type, ServiceTaskOptions taskOptions = null)
        {
            Type = type;
            TaskOptions = taskOptions;
        }

        private ServiceTaskOptions taskOptions;
        [DataMember(EmitDefaultValue = false)]
        public ServiceTaskOptions TaskOptions
        {
            get
            {
                // Options are created lazily through the virtual CreateTaskOptions. Setting null
                // makes the next read create a fresh instance.
                return this.taskOptions ?? (this.taskOptions = CreateTaskOptions());
            }

            set
            {
                this.taskOptions = value;
            }
        }

        #region Properties

        [DebugLog]
        public ServiceTaskTypes Type { get; set; }

        /// <summary>
        /// Service tasks that have no definition cannot be modified by users and will always be executed.
        /// </summary>
        [DebugLog]
        public virtual bool HasDefinition
        {
            get
            {
                return false;
            }
        }

        /// <summary>
        /// Data that is shown in the task's UI.
        /// </summary>
        [DebugLog]
        public virtual string Info
        {
            get
            {
                return string.Empty;
            }
        }

        #endregion

        public virtual void Process(IThreadedProcessor processor, IEventLogger debugLog, ServiceSchedule schedule)
        {
            // The base type cannot run; every task that is processed must override this.
            throw new NotSupportedException();
        }

        protected virtual void Encrypt(string password)
        {
        }
        
        protected virtual void Decrypt(string password)
        {
        }

        /// <summary>
        /// Changes this instance in place: Information is cleared and encrypted fields replace
        /// plain ones. Serialize does not undo this, so the object remains in its saved form
        /// afterwards.
        /// </summary>
        protected void BeforeSave(string password = null)
        {
            this.TaskOptions.BeforeSave();
            this.Encrypt(password ?? DbHelper.DatabasePassword);
        }

        [SuppressMessage("Microsoft.Naming", "CA1702:CompoundWordsShouldBeCasedCorrectly", MessageId = "AfterLoad")]
        protected void AfterLoad(string password = null)
        {
            this.Decrypt(password ?? DbHelper.DatabasePassword);
            TaskOptions.Initialize(this);
        }

        public string Serialize<T>(string password = null)  where T: ServiceTask
        {
            this.BeforeSave(password);
            return SerializeInternal<T>();
        }

        private string SerializeInternal<T>() where T: ServiceTask
        {
            // Casts this to T, so T must be the runtime type or a base of it, or the cast throws
            // InvalidCastException.
            return new XmlDataContractSerializer<T>().Write((T)this);
        }

        /// <summary>
        /// Expects exactly one row to be updated for the given id; otherwise throws
        /// InformationException. The finally block decrypts again even when the write fails. If
        /// BeforeSave itself throws, the try is never entered.
        /// </summary>
        protected void UpdateDefinition<T>(IDb db, Guid id, string password = null) where T: ServiceTask
        {
            if (db == null)
            {
                throw new ArgumentNullException("db");
            }

            BeforeSave(password);
            try
            {
                var definition = SerializeInternal<T>();

#pragma warning disable 612, 618
                var cs = new SqlUpdate(DbSchema.ServiceTasks);
#pragma warning restore 612, 618
                cs.AddField(DbSchema.ServiceTasks.Definition, definition);
                cs.Where.Add(DbSchema.ServiceTasks.Id, SqlComparisonOperator.Equal, id.ToString());

                // AddParameter doesn't work because it is xml
                if (db.ExecuteNonQuery(cs) != 1)
                {
                    throw new InformationException("The service job was not found in the database.");
                }
            }
            finally
            {
                AfterLoad(password);
            }
        }

        /// <summary>
        /// Default options, already initialized with this task.
        /// </summary>
        protected virtual ServiceTaskOptions CreateTaskOptions()
        {
            var result = new ServiceTaskOptions();
            result.Initialize(this);
            return result;
        }
    }

    /// <summary>
    /// Helper class for service tasks that carry Info.
    /// </summary>
    [DataContract(Namespace = "http://www.evneno.com")]
    public class ServiceTaskWithInfo : ServiceTask
    {
        /// <summary>
        /// Info is copied from the options' Information here, before any BeforeSave clears it.
        /// Because Info has no DataMember and no setter, it is not carried through data-contract
        /// serialization.
        /// </summary>
        public ServiceTaskWithInfo(ServiceTaskTypes type, ServiceTaskOptions taskOptions)
            : base(type, taskOptions)
        {
            Info = taskOptions?.Information;
        }

        public ServiceTaskWithInfo(ServiceTaskTypes type, string info = null)
            : base(type, null)
        {
            this.Info = info;
        }

        public override string Info { get; }
    }
}
