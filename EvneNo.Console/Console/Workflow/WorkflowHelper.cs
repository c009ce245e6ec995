using EvneNo.Console.Data;
using EvneNo.Data;

namespace EvneNo.Console.Workflow
{
    /// <summary>
    /// The workflow's part of the database regeneration (DataSetup.Regenerate).
    /// </summary>
    public static class WorkflowHelper
    {
        /// <summary>
        /// Makes sure the service job that runs the workflow rules exists.
        /// </summary>
        /// <param name="db">The database.</param>
        internal static void DataRegenerator(IDb db)
        {
            db.ExecuteStoredProcedure(DbSchema.SpConsoleEnsureRunWorkflowRulesServiceJob);
        }
    }
}
