/*
 * A log entry that can hold child entries, forming a tree built by LogDbHandler.ReadLogItems. The
 * column name constants double as SQL column names for LogDbHandler and LogDbPagingInfo. Setting
 * Timestamp goes through ChangeProperty under the name "Timestamp"; the other properties are
 * plain. ToString renders the tree depth-first, parents before children. The private overload
 * formats each entry, indented four spaces per level of depth.
 */
namespace EvneNo.Console.Logging {

	using System;
	using System.Collections.Generic;
	using System.Diagnostics;
	using System.Linq;
	using System.Text;

	/// <summary>
	/// Class that holds various information about action 
	/// </summary>
	public class LogItem : NotifyPropertyChanged {

		public LogItem() {
			this.Children = new List<LogItem>();
		}

		/// <summary>
		/// Getter-only and created in the constructor, so the list is never null; ReadLogItems
		/// fills it.
		/// </summary>
		public List<LogItem> Children {
			get;
		}

		public const String TimestampColumnName = "Timestamp";
		/// <summary>
		/// Plain property, separate from Timestamp, so setting it goes through no ChangeProperty
		/// call.
		/// </summary>
		public DateTime TimestampUtc { get; set; }

		private DateTime timestamp;
		public DateTime Timestamp {
			get { return this.timestamp; }
			set { this.ChangeProperty(TimestampColumnName, ref this.timestamp, value); }
		}



		public Guid? Id { get; set; }


		public Guid? ParentId { get; set; }

		public const String CategoryColumnName = "Category";
		public String Category { get; set; }

		public const String SeverityColumnName = "Severity";
		public TraceEventType Severity { get; set; }

		public const String MessageColumnName = "Message";
		public String Message { get; set; }

		public const String SourceColumnName = "Source";
		public String Source { get; set; }


		/// <summary>
		/// Additional data relative to a given action.
		/// </summary>
		public String Data { get; set; }

		public Boolean HasData {
			get { return (!this.Data.IsNullOrEmpty()); }
		}

		/// <summary>
		/// Appends one line for each non-empty field. Data is written as a block one level deeper,
		/// with the deeper indent after each line break.
		/// </summary>
		private void ToString(StringBuilder sb, Int32 indentLevel) {

			Action<StringBuilder, Int32> indent = delegate(StringBuilder builder, Int32 level) {
				for (Int32 i = 0; i < level; i++) {
					builder.Append("    ");
				}
			};

			Action<String, String> appendItem = delegate(String key, String value) {
				if (value.IsNullOrEmpty()) {
					return;
				}
				indent(sb, indentLevel);
				sb.Append(key);
				sb.Append(": ");
				sb.AppendLine(value);
			};

			appendItem(TimestampColumnName, this.Timestamp.ToString("yyyy-MM-dd HH:mm:ss.fff"));
			appendItem(MessageColumnName, this.Message);
			appendItem(CategoryColumnName, this.Category);
			appendItem(SeverityColumnName, this.Severity.ToString());
			appendItem(SourceColumnName, this.Source);

			if (!this.Data.IsNullOrEmpty()) {

				// A single space is passed because appendItem skips empty values, so this prints
				// just the "Extra Data: " header line.
				appendItem("Extra Data", " ");

				var indentBuilder = new StringBuilder();
				indent(indentBuilder, indentLevel + 1);

				var s = this.Data;
				var spaces = indentBuilder.ToString();
				// At level 0, Data "a" + newline + "b" becomes four spaces, "a", a newline, four
				// spaces, then "b".
				sb.AppendLine(spaces + s.Replace(Environment.NewLine, Environment.NewLine + spaces));
			}
			if (this.Children.Count > 0) {
				// Only the count is printed here; the children themselves are rendered by the
				// public ToString.
				appendItem("Sub actions", this.Children.Count.ToString());
			}
		}

		/// <summary>
		/// Returns a <see cref="String"/> that represents the current <see cref="Object"/>.
		/// </summary>
		/// <returns>
		/// A <see cref="String"/> that represents the current <see cref="Object"/>.
		/// </returns>
		public override String ToString() {

			// Uses an explicit stack instead of recursion. Children are pushed in reverse, so they
			// pop in list order. For example, A with children B and C renders A at level 0, then B
			// and all of B's descendants, then C at level 1.
			var traversal = new Stack<Pair<LogItem, Int32>>();
			traversal.Push(new Pair<LogItem, Int32>(this, 0));

			var builder = new StringBuilder();
			do {
				var currentPair = traversal.Pop();

				// Each entry is preceded by a blank line.
				builder.AppendLine();

				var item = currentPair.First;
				var currentLevel = currentPair.Second;

				item.ToString(builder, currentLevel);

				if (item.Children.Count > 0) {
					currentLevel++;
					foreach (var child in Enumerable.Reverse(item.Children)) {
						traversal.Push(new Pair<LogItem, Int32>(child, currentLevel));
					}
				}
			} while (traversal.Count > 0);

			return builder.ToString();
		}
	}
}
