/*
 * Wraps a non-null element with a settable Placement. The element is exposed as object so
 * GenerationResult.Insert can match it by reference. ToString renders as the element does.
 */
using System;
using EvneNo.Data.SqlBuilder;

namespace EvneNo.Console.Reports
{
	internal class Statement<T> : IStatement, ISqlClause where T : class
	{
		public Statement(T element, StatementPlacement placement = StatementPlacement.AsProvided)
		{
			if (element == null)
				throw new ArgumentNullException("element");

			Element = element;
			Placement = placement;
		}

		public override string ToString() => Element.ToString();

		public T Element { get; }

		object IStatement.Element => Element;

		public StatementPlacement Placement { get; set; }
	}
}
