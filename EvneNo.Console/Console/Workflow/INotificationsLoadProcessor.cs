/*
 * Internal hooks for loading notifications. UpdateSql alters a SqlSelect, UpdateDefinition fills a
 * definition from a DataRowReader, and CreateResult builds a TResult from a BaseNotification and
 * its definition. TResult is only returned and TDefinition is only taken in, which is what lets
 * them be covariant and contravariant. TDefinition must derive from NotificationDefinition.
 */
using System.Diagnostics.CodeAnalysis;
using EvneNo.Data;
using EvneNo.Data.SqlBuilder;

namespace EvneNo.Console.Workflow
{
    [SuppressMessage("Microsoft.Naming", "CA1710:IdentifiersShouldHaveCorrectSuffix", MessageId = "TDefinition")]
    [SuppressMessage("Microsoft.Naming", "CA1710:IdentifiersShouldHaveCorrectSuffix", MessageId = "TResult")]
    internal interface INotificationsLoadProcessor<out TResult, in TDefinition> where TDefinition : NotificationDefinition
    {
        void UpdateDefinition(TDefinition definition, DataRowReader reader);
        TResult CreateResult(BaseNotification notification, TDefinition definition);
        void UpdateSql(SqlSelect sql);
    }
}
