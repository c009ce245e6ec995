/*
 * Wraps this machine's first 6-byte hardware address and formats it either as 12 hex characters or
 * as colon-separated text, with both strings cached per instance. ToTrickyLong and FromTrickyLong
 * convert between that hex text and a long whose two 3-byte halves are swapped.
 */
using System;
using System.Linq;
using System.Net.NetworkInformation;
using System.Text;

namespace Console.Core.Dashboard.Network
{
    /// <summary>
    /// Info about a MAC address; data fields...
    /// </summary>
    class MAC
    {
        private PhysicalAddress _address;
        /// <summary>
        /// These are lazily filled caches; null means the string has not been computed yet.
        /// </summary>
        private string noDelim = null;
        private string withDelim = null;


        // strings with 17 and 12 chars
        public string NoDelimiters
        {
            get
            {
                if (noDelim == null)
                {
                    noDelim = _address.ToString();
                    // PhysicalAddress.ToString gives bare hex, so filtering to letters and digits
                    // runs only when the length differs from 12.
                    if (noDelim.Length != 12)
                    {
                        StringBuilder sb = new StringBuilder(12);
                        foreach (char c in noDelim)
                        {
                            if (char.IsLetterOrDigit(c))
                                sb.Append(c);
                        }
                        noDelim = sb.ToString();
                    }
                }
                return noDelim;
            }
        }
        // Make no-delimiter string to string with delimiters..
        public string WithDelimiters
        {
            get
            {
                if (withDelim == null)
                {
                    withDelim = _address.ToString();
                    // 17 chars 6 bytes with : delimiter..
                    int len = withDelim.Length;
                    int ck = 17;
                    if (len != ck)
                    {
                        StringBuilder sb = new StringBuilder(ck + 1);
                        for (var i = 0; i < len; ++i)
                        {
                            sb.Append(withDelim[i]);
                            // A colon follows each odd index, so 001122334455 becomes
                            // 00:11:22:33:44:55: before the trailing colon is dropped.
                            if ((i % 2) != 0) sb.Append(':');
                        }
                        sb.Length -= 1;
                        withDelim = sb.ToString();
                    }
                }
                return withDelim;
            }
        }

        /// <summary>
        /// Both Substring calls rely on NoDelimiters having at least 12 characters.
        /// </summary>
        public long ToTrickyLong()
        {
            string noDel = NoDelimiters;

            // Now shuffle positions; swap 6..11 with 0..5
            int mid = int.Parse("6");
            int end = int.Parse("0");
            // The halves swap here, so 001122334455 becomes 334455001122, which is parsed as hex
            // to 0x334455001122.
            noDel = noDel.Substring(mid, mid) + noDel.Substring(end, mid);

            return long.Parse(noDel, System.Globalization.NumberStyles.HexNumber);
        }

        public static string FromTrickyLong(long nMac)
        {
            // Backwards tricky long to hex string, without delimiters...
            string mac = nMac.ToString("X").PadLeft(int.Parse("12"), '0');

            // Now shuffle positions; swap 6 positions..
            int mid = int.Parse("6");
            int end = int.Parse("0");
            // This reverses ToTrickyLong: 0x334455001122 formats as 334455001122 and swaps back to
            // 001122334455, in uppercase and without colons.
            string macT = mac.Substring(mid, mid) + mac.Substring(end, mid);

            return macT;
        }

        public static MAC Get
        {
            get
            {
                // Each read enumerates the interfaces and builds a new instance with empty caches;
                // First throws if no interface has a 6-byte address.
                MAC m = new MAC();
                // This machine's hardware address: the first interface with a 6-byte one.
                m._address = NetworkInterface.GetAllNetworkInterfaces().Select(n => n.GetPhysicalAddress()).First(a => a.GetAddressBytes().Length == 6);
                return m;
            }
        }
    }
}
