/*
 * Serializable base for logic statement items; its clone-update and text-rendering hooks do
 * nothing here, so behavior comes only from subclasses that override them.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Text;

namespace EvneNo.Console.CustomTypes
{
  /// <summary>
  /// The KnownType attributes let the data contract serializer accept the item and group subclasses
  /// wherever this base type is declared.
  /// </summary>
  [DataContract(Namespace = "http://www.evneno.com")]
  [KnownType(typeof(LogicStatementItem))]
  [KnownType(typeof(LogicStatementGroup))]
  public class LogicStatementBaseItem : NotifyPropertyChanged
  {
    protected virtual void UpdateCloneInternal<T>(T clone) where T : LogicStatementBaseItem
    {
      // Nothing to do.
    }

    public virtual void ToString(StringBuilder builder,
        Dictionary<Guid, NameValuePair<bool>> typesMap)
    {
      // Do nothing.
    }
  }
}
