/*
 * Builds, once when the type is first used, the numbered list of service task types that clients
 * may send as commands. GetList takes every ServiceTaskTypes value, drops a fixed set of types,
 * and pairs each remaining type with a sequential integer. The static readonly List field holds
 * that result for all callers.
 */
using System.Collections.Generic;
using System.Linq;
using Utilities = EvneNo.Utility.Utility;

namespace EvneNo.Console.ServiceTasks
{
    /// <summary>
    /// A list of possible commands that clients may send to the PrileVio WCF Service 
    /// </summary>
    public static class ServerServiceCommands
    {
        #region Constructors

        private static List<Pair<int, ServiceTaskTypes>> GetList()
        {
            // The lambda captures this counter and advances it only for types that pass the
            // filter, so numbers run 0, 1, 2 with no gaps. For example, if the first two enum
            // values are excluded, the third value gets 0. ToList runs the query once, so the
            // numbering is fixed at initialization.
            var command = 0;
            return
                Utilities.EnumUtility.GetValuesAsList<ServiceTaskTypes>()
                    .Select(item => (ServiceTaskTypes)item.Value)
                    .Where(
                        taskType =>
                        {
                            switch (taskType)
                            {
                                // Each type listed in these cases returns false and is left out of
                                // the command list.
                                case ServiceTaskTypes.None:
                                case ServiceTaskTypes.ExportReport:
                                case ServiceTaskTypes.ExportData:
                                case ServiceTaskTypes.PurgeResults:
                                case ServiceTaskTypes.PurgeLogs:
                                case ServiceTaskTypes.PruneEndpoints:
                                case ServiceTaskTypes.RemoveEndpoints:
                                case ServiceTaskTypes.PurgeClientActivity:
                                case ServiceTaskTypes.PurgeMatches:
                                case ServiceTaskTypes.PurgeMatchPreviews:
                                case ServiceTaskTypes.PurgeMessages:
                                case ServiceTaskTypes.TraceLogCleanup:
                                    return false;

                                default:
                                    return true;
                            }
                        })
                    .Select(taskType => new Pair<int, ServiceTaskTypes>(command++, taskType))
                    .ToList();
        }

        #endregion Constructors

        /// <summary>
        /// Assigned by the static field initializer. The field is readonly, but the List itself can
        /// still be modified by any caller.
        /// </summary>
        public static readonly List<Pair<int, ServiceTaskTypes>> List = GetList();
    }
}
