namespace EvneNo.Console.Endpoints
{
    using System;
    using System.Net;
    using System.Text;
    using System.Text.RegularExpressions;

    /// <summary>Represents an IP address range.</summary>
    public class IPRange 
    {
        /// <summary>Gets or sets the start address of the range.</summary>
        public uint Start
        {
            get;
            private set;
        }

        /// <summary>Gets or sets the end address of the range.</summary>
        public uint End
        {
            get;
            private set;
        }

        /// <summary>The regular expression used to parse range strings.</summary>
        private static readonly Regex rx = new Regex(@"^(?<start>(?:\d{1,3}\.){3}\d{1,3})(?:/(?<bits>\d{1,2}))?(?:-(?<end>(?:\d{1,3}\.){0,3}\d{1,3}))?$", RegexOptions.Compiled | RegexOptions.CultureInvariant);

        /// <summary>Initializes a new instance of the <see cref="EvneNo.Console.Endpoints.IPRange" /> class.</summary>
        /// <param name="start">The start of the range.</param>
        /// <param name="end">The end of the range.</param>
        protected IPRange(uint start, uint end)
        {
            this.Start = start;
            this.End = end;
        }

        /// <summary>Creates a bit mask from the specified number of leading bits.</summary>
        /// <param name="bits">The number of leading bits.</param>
        /// <returns>The bit mask.</returns>
        private static uint GetMask(int bits)
        {
            if (bits == 32)
            {
                return uint.MaxValue;
            }
            else if (bits == 0)
            {
                return 0;
            }
            else
            {
                return ~((1u << (32 - bits)) - 1);
            }
        }

        /// <summary>Converts an IP address to an unsigned integer.</summary>
        /// <param name="address">The IP address.</param>
        /// <returns>The unsigned integer.</returns>
        private static uint GetAddress(IPAddress address)
        {
            return (uint)ConversionHelper.IPAddressToLong(address.GetAddressBytes());
        }

        /// <summary>Attempts to create an IP range from a string.</summary>
        /// <param name="query">The query, e.g. 1.2.3.4, 1.2.3.4-120 and 1.2.3.4/24.</param>
        /// <returns>The range or <c>null</c> if the provided string could not be parsed.</returns>
        public static IPRange Parse(string query)
        {
            if (string.IsNullOrEmpty(query))
            {
                return null;
            }

            Match match = rx.Match(query.Replace(" ", string.Empty));

            if (!match.Success)
            {
                return null;
            }

            IPAddress startAddress;
            string rawStart = match.Groups["start"].Value;

            if (!IPAddress.TryParse(rawStart, out startAddress))
            {
                return null;
            }

            Group group = match.Groups["bits"];
            int bits;
            bool hasBits = group.Success;

            if (hasBits)
            {
                if (!int.TryParse(group.Value, out bits) || bits < 0 || bits > 32)
                {
                    return null;
                }
            }
            else
            {
                bits = 24;
            }

            uint end = 0;
            group = match.Groups["end"];

            if (group.Success)
            {
                string rawEnd = group.Value;
                int count = rawEnd.Split('.').Length;

                if (!hasBits)
                {
                    bits = 32 - (count * 8);
                }
                
                if (count != 4)
                {
                    string[] left = rawStart.Split('.');
                    StringBuilder builder = new StringBuilder();

                    for (int i = 0; i < 4 - count; i++)
                    {
                        builder.Append(left[i]);
                        builder.Append(".");
                    }

                    builder.Append(rawEnd);
                    rawEnd = builder.ToString();
                }

                IPAddress tmp;

                if (!IPAddress.TryParse(rawEnd, out tmp))
                {
                    return null;
                }

                end = GetAddress(tmp);
            }

            uint mask = GetMask(bits);
            uint start = GetAddress(startAddress);
            uint masked = start & mask;

            if (group.Success)
            {
                end = masked | (end & ~mask);
            }
            else if (hasBits)
            {
                end = masked | ~mask;
            }
            else
            {
                end = start;
            }

            if (start > end)
            {
                return null;
            }

            return new IPRange(start, end);
        }
    }
}
