/*
 * Collects generated SQL statements sorted by placement, then splits them into leading, main and
 * finalizing groups around one main SELECT. Add keeps the list ordered by Placement. Insert
 * positions a statement next to the one whose Element is a given object. Add(GenerationResult)
 * merges another result and its permission flag. GetStatements adds ";" separators, marks the
 * first CTE select of each run, then walks backward to pick the main query.
 * Statements.GenerateCountStatement can then turn that main query into a count.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using EvneNo.Console.Reports.Design;
using EvneNo.Data.SqlBuilder;

namespace EvneNo.Console.Reports
{
	internal class GenerationResult
	{
		/// <summary>
		/// Stays sorted by Placement through Add; Insert may replace entries in place or splice new
		/// ones between them.
		/// </summary>
		private readonly List<IStatement> statements = new List<IStatement>();

		public bool InsufficientPermissions { get; set; }

		public void Add(IStatement statement)
		{
			if (statement == null)
				return;

			int i = 0;
			// The scan stops at the first entry with a greater placement, so ties keep their
			// arrival order. With placements A, A, B (A < B), adding another A gives i = 2.
			for (; i < statements.Count && statements[i].Placement <= statement.Placement; i++) ;
			statements.Insert(i, statement);
		}

		public void Insert(IStatement statement, object reference)
		{
			if (statement == null)
				throw new ArgumentNullException("statement");
			if (reference == null)
				throw new ArgumentNullException("reference");

			int index = statements.FindIndex(s => s != null && s.Element == reference);

			if (index == -1)
				throw new ReportDesignException("The reference object could not be found.");

			var placement = statement.Placement;

			// The new statement takes the reference's placement so later sorted Adds treat it like
			// the reference. Its own placement only chose replace, before or after.
			statement.Placement = statements[index].Placement;

			// AsProvided replaces the reference statement; Begin and End keep it and insert
			// next to it.
			if (placement == StatementPlacement.AsProvided)
				statements[index] = statement;

			else {
				statements.Insert(placement == StatementPlacement.Begin ? index : index + 1, statement);
			}
		}

		public void Add(GenerationResult result)
		{
			if (result.InsufficientPermissions)
				InsufficientPermissions = true;

			foreach (IStatement statement in result.statements)
				Add(statement);
		}

		internal Statements GetStatements()
		{
			// True while the next CTE select would be the first since the last ";" separator.
			bool first = true;

			List<IStatement> list = new List<IStatement>();
			foreach (IStatement statement in statements) {
				list.Add(statement);

				if (statement is SqlSelectStatement s && s.HasCte) {
					s.Element.Cte.First = first;

					if (first)
						first = false;
				}

				// A separator follows anything that is not a select, and any SELECT INTO.
				// Resetting first makes the next CTE select start a new run.
				if (!(statement is SqlSelectStatement) && !(statement.Element is SqlSelect) || statement.Element is SqlSelect s1 && !StringUtility.IsNullOrEmpty(s1.IntoTable)) {
					list.Add(new Statement<string>(";"));
					first = true;
				}
			}

			Statements stat = new Statements();
			int? index = null;
			// Walking backward, trailing non-selects go to Finalizing and the last select becomes
			// Main. Non-first CTE selects before it join Main. At the first CTE select, a plain
			// select or a non-select, everything earlier goes to Leading.
			for (int i = list.Count - 1; i >= 0; i--) {
				IStatement statement = list[i];

				if (statement is SqlSelectStatement s) {
					bool hasCte = s.HasCte;

					if (index != null) {
						if (hasCte && !s.Element.Cte.First) {
							stat.Main.Add((ISqlClause)statement);
						}
						else {
							if (hasCte)
								stat.Main.Add((ISqlClause)statement);
							else
								stat.Leading.Add((ISqlClause)statement);

							i--;

							for (; i >= 0; i--)
								stat.Leading.Add((ISqlClause)list[i]);

							break;
						}
						continue;
					}

					// The main select found at the end must not itself carry a CTE; the code
					// throws if it does.
					if (hasCte)
						throw new ApplicationException();

					stat.Main.Add((ISqlClause)statement);
					index = i;
				}
				else {
					if (index != null) {
						for (; i >= 0; i--)
							stat.Leading.Add((ISqlClause)list[i]);

						break;
					}

					stat.Finalizing.Add((ISqlClause)statement);
				}
			}

			// Throws when the list holds no select at all.
			if (stat.Main.IsEmpty())
				throw new ApplicationException();

			// The groups were filled back to front, so reversing them restores forward order.
			stat.Leading.Reverse();
			stat.Main.Reverse();
			stat.Finalizing.Reverse();

			return stat;
		}

		public class Statements
		{
			public Statements()
			{
				Leading = new SqlStatementCollection(false);
				Main = new SqlStatementCollection(false);
				Finalizing = new SqlStatementCollection(false);
			}

			public SqlStatementCollection Leading { get; }

			public SqlStatementCollection Main { get; }

			public SqlStatementCollection Finalizing { get; }

			public void GenerateCountStatement(bool paged)
			{
				// Rewrites the main query in place into SELECT COUNT(*); INTO, fields and ordering
				// are dropped. A paged query's WHERE holds only its page and is dropped too; any
				// other WHERE holds the report's filters and stays, so the count is of those rows.
				if (!(Main.Last() is SqlSelectStatement s))
					throw new ApplicationException();

				var statement = s.Element;

				if (!StringUtility.IsNullOrEmpty(statement.IntoTable))
					statement.IntoTable = null;

				statement.Fields.Clear();
				if (paged)
					statement.Where.Clear();
				statement.Order.Clear();

				statement.Fields.Add(new SqlAggregateField("*", SqlAggregationType.Count));
			}
		}
	}
}
