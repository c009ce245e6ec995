/*
 * Writes export rows as comma-separated text and offers helpers to read such text back. Export may
 * first write a "sep=," line, depending on the global setting. When the columns config is valid it
 * then writes a header of column titles. After that it writes one line for each row the processor
 * hands to its callback, with each value flattened to one line and quoted as needed.
 * DetectSeparator reads a separator line of that kind, and SplitCsvLine splits one line into
 * values with a small state machine over ParsingState, undoing the quoting that QuoteAndEscape
 * applies.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace EvneNo.Console.Export
{
    public class CsvExporter : IExporter
    {
        /// <summary>
        /// States of SplitCsvLine. AfterSeparator is the start of a field and also the state at the
        /// start of the line. Outside follows a closing quote and skips everything up to the next
        /// separator.
        /// </summary>
        private enum ParsingState
        {
            Outside,
            InsideQuoted,
            InsideUnquoted,
            AfterSeparator,
        }

        private const string SepInstruction = "sep=";
        
        public const char DefaultSeparator = ',';
        /// <summary>
        /// Returns the separator declared by a line such as "Sep = ;": whitespace is dropped and
        /// letters lowered, giving "sep=;", and when exactly one character follows "sep=" it is
        /// returned (';'). Because of the lowering, "sep=X" gives 'x'. A whitespace separator is
        /// removed before the check, so "sep=\t" gives null. Null or empty input gives null.
        /// </summary>
        public static char? DetectSeparator(string line)
        {
            if (string.IsNullOrEmpty(line))
            {
                return null;
            }

            var sb = new StringBuilder();
            foreach (var c in line)
            {
                if (!char.IsWhiteSpace(c))
                {
                    sb.Append(char.ToLower(c));
                }
            }
            var noWhitespaces = sb.ToString();

            if (noWhitespaces.Length == SepInstruction.Length + 1 && noWhitespaces.StartsWith(SepInstruction))
            {
                return noWhitespaces[noWhitespaces.Length - 1];
            }
            return null;
        }

        /// <summary>
        /// Quotes a value only when needed. Any double quote is doubled and the whole value
        /// wrapped, so a"b becomes "a""b". A value containing the separator is wrapped without
        /// other change, so a,b becomes "a,b". Anything else is returned as is, and null or empty
        /// gives an empty string.
        /// </summary>
        public static string QuoteAndEscape(string value, char separator = ',')
        {
            if (string.IsNullOrEmpty(value))
            {
                return string.Empty;
            }

            if (value.Contains("\""))
            {
                return "\"" + value.Replace("\"", "\"\"") + "\"";
            }

            if (value.Contains(separator.ToString()))
            {
                return "\"" + value + "\"";
            }

            return value;
        }

        /// <summary>
        /// Splits one line into values; the line is trimmed first, so whitespace at its ends never
        /// reaches a value. Traced on a, "b""c" ,d: 'a' starts an unquoted value that the comma
        /// ends; the space before the quote is skipped; the quoted part gives b"c with the doubled
        /// quote collapsed; the space after the closing quote is skipped in Outside up to the
        /// comma; d ends at end of input. Result: a, b"c, d.
        /// </summary>
        public static List<string> SplitCsvLine(string line, char separator = ',')
        {
            if (line == null)
            {
                throw new ArgumentNullException(nameof(line));
            }

            var ret = new List<string>();
            line = line.Trim();
            var state = ParsingState.AfterSeparator;
            var sb = new StringBuilder();
            using (var sr = new StringReader(line))
            {
                // Adds the collected characters as one value and clears the buffer for the next
                // one.
                Action endValue = () =>
                {
                    ret.Add(sb.ToString());
                    sb.Length = 0;
                };

                while (true)
                {
                    var i = sr.Read();

                    if (i == -1)
                    {
                        // At end of input an open unquoted value is added, and a line ending right
                        // after a separator gets a final empty value. So "a," gives a and an empty
                        // string, ",," gives three empty strings, and an empty line gives no
                        // values.
                        if (state == ParsingState.InsideUnquoted || (ret.Count > 0 && state == ParsingState.AfterSeparator))
                        {
                            endValue();
                        }
                        break;
                    }

                    var c = (char)i;
                    switch (state)
                    {
                        case ParsingState.Outside:
                            if (c == separator)
                            {
                                state = ParsingState.AfterSeparator;
                            }
                            // Characters between a closing quote and the next separator are
                            // dropped.
                            continue;

                        case ParsingState.AfterSeparator:
                            if (c == '"')
                            {
                                state = ParsingState.InsideQuoted;
                                continue;
                            }
                            // A separator right at the start of a field closes an empty value.
                            if (c == separator)
                            {
                                endValue();
                                continue;
                            }
                            // Leading whitespace is read ahead with Peek. If a quote follows, the
                            // whitespace is dropped and the quote is read next in this same state.
                            // Otherwise it is kept at the start of an unquoted value, so "a, b"
                            // gives a and " b".
                            if (char.IsWhiteSpace(c))
                            {
                                var ws = new StringBuilder();
                                ws.Append(c);
                                while (true)
                                {
                                    i = sr.Peek();
                                    if (i == -1)
                                    {
                                        sb.Append(ws);
                                        state = ParsingState.InsideUnquoted;
                                        break;
                                    }
                                    c = (char)i;

                                    if (!char.IsWhiteSpace(c))
                                    {
                                        if (c == '"')
                                        {
                                            // whitespace before opening quote is ignored
                                        }
                                        else
                                        {
                                            sb.Append(ws);
                                            state = ParsingState.InsideUnquoted;
                                        }
                                        break;
                                    }
                                    sr.Read();
                                    ws.Append(c);
                                }
                                continue;
                            }
                            sb.Append(c);
                            state = ParsingState.InsideUnquoted;
                            continue;

                        case ParsingState.InsideQuoted:
                            if (c == '"')
                            {
                                // fetch next character
                                var peek = sr.Peek();
                                if (peek == '"')
                                {
                                    // this is an escaped quote
                                    sb.Append(c);
                                    sr.Read();
                                    continue;
                                }
                                // Any other quote closes the value; the closing quote itself is
                                // never stored.
                                endValue();
                                // A closing quote at end of input returns at once, since the value
                                // has already been added.
                                if (peek == -1)
                                {
                                    return ret;
                                }

                                state = ParsingState.Outside;
                                continue;
                            }
                            // Ordinary characters inside quotes, separators included, fall through
                            // to be appended.
                            break;

                        case ParsingState.InsideUnquoted:
                            if (c == separator)
                            {
                                endValue();
                                state = ParsingState.AfterSeparator;
                                continue;
                            }
                            break;
                    }

                    // Reached by break from InsideQuoted or InsideUnquoted and appends the
                    // character to the current value.
                    sb.Append(c);
                }
            }

            return ret;
        }

        /// <summary>
        /// Returns "sep=," when forced or when the console setting asks for it, otherwise null;
        /// Export writes it only when it is non-null.
        /// </summary>
        public static string GetSepInstruction(bool force = false)
        {
            if (!force && !(bool)Config.GlobalSettings.Current.Console.WriteSeparatorInstructionInCsv)
            {
                return null;
            }
            return SepInstruction + DefaultSeparator;
        }

        public void Export(IExportProcessor processor, Stream stream)
        {
            if (processor == null)
            {
                throw new ArgumentNullException(nameof(processor));
            }

            // Disposing the StreamWriter flushes the output and also closes the stream passed in.
            using (var sw = new StreamWriter(stream))
            {
                var sep = GetSepInstruction();
                if (sep != null)
                {
                    sw.WriteLine(sep);
                }

                // The same separator is used for the sep line, the headers and the rows, and it
                // matches the default of QuoteAndEscape.
                var sepString = DefaultSeparator.ToString();
                if (processor.Config.IsColumnsConfigValid)
                {
                    // Titles are not quoted. Any separator in them becomes '_' instead, so "a,b"
                    // becomes "a_b" and the header keeps one field per column.
                    sw.WriteLine(processor.Config.GetOrderedColumnsConfig().Select(c => c.Title.Replace(sepString, "_")).Join(sepString));
                }
                
                processor.ProcessData((values) =>
                    {
                        for (int i = 0; i < values.Length; i++)
                        {
                            // Null becomes empty, and each CR LF, lone CR or lone LF becomes one
                            // space, so a value spanning lines stays within a single CSV line:
                            // "x\r\ny" becomes "x y". Values are rewritten in place in the array.
                            var raw = (values[i] ?? string.Empty).ToString().Replace("\r\n", " ").Replace("\r", " ").Replace("\n", " ");
                            values[i] = QuoteAndEscape(raw);
                        }
                        sw.WriteLine(values.Join(sepString));
                    }
                );
            }
        }

        public string Extension => "csv";

        public string ContentType => "text/plain";
    }
}
