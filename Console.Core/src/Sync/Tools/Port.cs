/*
 * Port helpers for the sync settings UI. GetAvailable finds a port number that no local TCP
 * connection uses. IsAvailable checks one port against active TCP connections and both TCP and UDP
 * listeners. The Validate methods check port text through Helper.FormatPort and show an error box
 * on failure. UsageMessage combines validation and the availability check into one error, info or
 * warning message. Every check reads a snapshot of the current tables, so a port reported free can
 * still be taken before the caller binds it.
 */
using System;
using System.Net.NetworkInformation;
using System.Collections.Generic;
using Console.Model;
using Console.Common;
using Console.Controls;
using System.Windows.Forms;
using Console.Common.Dashboard;

namespace Console.Core.Sync.Tools
{
    public static class Port
    {
        /// <summary>
        /// Takes one snapshot of the active TCP connections and increments startPort while any
        /// connection's local port equals it; listeners and UDP are not consulted. Example with
        /// connections on 5000 and 5001 and a start of 5000: the first pass hits 5000, the second
        /// hits 5001, and the third finds nothing, so the result is 5002.
        /// </summary>
        public static int GetAvailable(int startPort)
        {
            IPGlobalProperties ipProperties = IPGlobalProperties.GetIPGlobalProperties();
            TcpConnectionInformation[] connections = ipProperties.GetActiveTcpConnections();
            bool found = true;

            while (found)
            {
                found = false;

                foreach (TcpConnectionInformation information in connections)
                {
                    if (information.LocalEndPoint.Port == startPort)
                    {
                        found = true;
                    }
                }

                if (found) { startPort++; }
            }

            return startPort;
        }

        public static bool IsAvailable(int port)
        {
            IPGlobalProperties ipProperties = IPGlobalProperties.GetIPGlobalProperties();

            // Tcp Test

            foreach (TcpConnectionInformation information in ipProperties.GetActiveTcpConnections())
            {
                if (information.LocalEndPoint.Port == port)
                {
                    return false;
                }
            }

            // Udp, Tcp Listeners Test

            List<System.Net.IPEndPoint> ls = new List<System.Net.IPEndPoint>();
            // Listeners cover bound sockets that have no connection entry, including every UDP
            // socket, so a port can fail here after passing the connection test.
            ls.AddRange(ipProperties.GetActiveTcpListeners());
            ls.AddRange(ipProperties.GetActiveUdpListeners());

            foreach (System.Net.IPEndPoint endPoint in ls)
            {
                if (endPoint.Port == port)
                {
                    return false;
                }
            }

            return true;
        }

        public static void UsageMessage(string sPort)
        {
            if (!Helper.FormatPort(ref sPort))
            {
                VALBERIOMsgBox.ShowError("'" + sPort + "' is not a valid port.", "Check Port Usage", false);
            }
            else
            {
                // Parses sPort as rewritten by FormatPort, not as the caller passed it.
                int port = Int32.Parse(sPort);

                if (IsAvailable(port))
                {
                    VALBERIOMsgBox.ShowInfo("Port '" + port.ToString() + "' is available!", "Check Port Usage", false);
                }
                else
                {
                    VALBERIOMsgBox.ShowWarning("Port '" + port.ToString() + "' is in use.", "Check Port Usage", false);
                }
            }
        }

        /// <summary>
        /// Returns the formatted port text, or null after an error box titled with context. Unlike
        /// the IP validators, this error box is shown whatever context is.
        /// </summary>
        public static string Validate(string context, string port)
        {
            if (!Helper.FormatPort(ref port))
            {
                VALBERIOMsgBox.ShowError("'" + port + "' is not a valid port.", context, false);
                return null;
            }

            return port;
        }

        /// <summary>
        /// On success the TextBox is rewritten with the formatted text, so the box and the return
        /// value match. On failure the box keeps the original text.
        /// </summary>
        public static string Validate(string context, TextBox tbx)
        {
            string port = tbx.Text;

            if (Helper.FormatPort(ref port))
            {
                tbx.Text = port;
            }
            else
            {
                VALBERIOMsgBox.ShowError("'" + port + "' is not a valid port.", context, false);
                port = null;
            }

            return port;
        }
    }
}
