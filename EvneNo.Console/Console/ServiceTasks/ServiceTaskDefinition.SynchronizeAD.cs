/*
 * Defines the task contract for SynchronizeADUsers; it always has a definition and its options are
 * of type SynchronizeADUsersTaskOptions.
 */
using System.Diagnostics.CodeAnalysis;
using System.Runtime.Serialization;

namespace EvneNo.Console.ServiceTasks
{
    [DataContract(Name = "SynchronizeADUsers", Namespace = "http://www.evneno.com")]
    public class SynchronizeADUsersContract : ServiceTaskWithInfo
    {
        /// <summary>
        /// When taskOptions is null, Info starts null and the options are created lazily by
        /// CreateTaskOptions on first access.
        /// </summary>
        public SynchronizeADUsersContract(SynchronizeADUsersTaskOptions taskOptions = null)
            : base(ServiceTaskTypes.SynchronizeADUsers, taskOptions)
        {
        }

        public SynchronizeADUsersTaskOptions TaskOptions
        {
            get
            {
                // Casts the base options, so options of another type set through the base property
                // make this getter throw.
                return (SynchronizeADUsersTaskOptions)base.TaskOptions;
            }
            
            set
            {
                base.TaskOptions = value;
            }
        }

        public override bool HasDefinition
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// Returns new options without calling Initialize, unlike the base version.
        /// </summary>
        protected override ServiceTaskOptions CreateTaskOptions()
        {
            return new SynchronizeADUsersTaskOptions();
        }
    }
}
