/*
 * IPv4 helpers for the sync settings UI. They list this host's IPv4 addresses, find the network
 * adapter that owns an address, and move an address between a dotted string and four octet
 * TextBoxes. Validation goes through Helper.FormatIPAddress, which receives the string by ref and
 * may rewrite it. A null context suppresses the error box, leaving the null return as the only
 * sign of failure.
 */
using System; 
using System.Collections.Generic; 
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Windows.Forms; 
using Console.Common; 
using Console.Common.Dashboard;

namespace Console.Core.Sync.Tools
{
    internal static class IpAddress
    {
        /// <summary>
        /// Resolves this machine's own name through DNS and keeps only InterNetwork (IPv4) results
        /// as dotted strings, in the order the resolver returns them.
        /// </summary>
        public static List<string> GetAvailable()
        {
            List<string> ips = new List<string>();

            IPHostEntry host = Dns.GetHostEntry(Dns.GetHostName());
            foreach (IPAddress ip in host.AddressList)
            {
                if (ip.AddressFamily == AddressFamily.InterNetwork)
                {
                    ips.Add(ip.ToString());
                }
            }

            return ips;
        }

        /// <summary>
        /// Matches by exact string equality with each unicast address's ToString form. Returns the
        /// first matching adapter's description, or an empty string when no adapter matches.
        /// </summary>
        public static string GetNetInterfaceDescription(string ip)
        {
            NetworkInterface[] nets = NetworkInterface.GetAllNetworkInterfaces();

            foreach (NetworkInterface net in nets)
            {
                IPInterfaceProperties props = net.GetIPProperties();

                foreach (UnicastIPAddressInformation info in props.UnicastAddresses)
                {
                    if (info.Address.ToString() == ip)
                    {
                        return net.Description;
                    }
                }
            }

            return "";
        }

        /// <summary>
        /// Needs at least four dot-separated parts; fewer throw IndexOutOfRangeException, and any
        /// parts beyond the fourth are ignored.
        /// </summary>
        public static void Set(string ip, TextBox tbx1, TextBox tbx2, TextBox tbx3, TextBox tbx4)
        {
            string[] ips = ip.Split('.');

            tbx1.Text = ips[0];
            tbx2.Text = ips[1];
            tbx3.Text = ips[2];
            tbx4.Text = ips[3];
        }

        public static string Validate(string ip) { return Validate(null, ip); }

        public static string Validate(string context, string ip)
        {
            if (Helper.FormatIPAddress(ref ip))
            {
                return ip;
            }
            else
            {
                // The message quotes ip as it was after FormatIPAddress took it by ref, which may
                // differ from the caller's input.
                if (context != null) { VALBERIOMsgBox.ShowError("'" + ip + "' is not a valid IP address.", context, false); }

                return null;
            }
        }

        public static string Validate(TextBox tbx1, TextBox tbx2, TextBox tbx3, TextBox tbx4)
        {
            return Validate(null, tbx1, tbx2, tbx3, tbx4);
        }

        public static string Validate(string context, TextBox tbx1, TextBox tbx2, TextBox tbx3, TextBox tbx4)
        {
            // Joins the four boxes as 'a.b.c.d'. On success the formatted result is split back
            // into the boxes, so they show what FormatIPAddress produced.
            string ip = string.Join(".", new string[] { tbx1.Text, tbx2.Text, tbx3.Text, tbx4.Text });

            if (Helper.FormatIPAddress(ref ip))
            {
                Set(ip, tbx1, tbx2, tbx3, tbx4);
                return ip; 
            }
            else
            {
                if (context != null) { VALBERIOMsgBox.ShowError("'" + ip + "' is not a valid IP address.", context, false); }

                return null;
            }
        }
    
    }
}
