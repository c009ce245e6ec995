using System;
using System.Net;
using System.Net.Sockets;
using Lextm.SharpSnmpLib.Messaging;

namespace EvneNo.Console.Workflow
{
    /// <summary>Sends a trap as one UDP datagram to the manager's end point (the notification's host and port).</summary>
    public class SnmpSender : ISnmpSender
    {
        public void Send(TrapV2Message message, EndPoint endPoint)
        {
            if (message == null) { throw new ArgumentNullException(nameof(message)); }
            if (endPoint == null) { throw new ArgumentNullException(nameof(endPoint)); }

            var bytes = message.ToBytes();
            using (var socket = new Socket(endPoint.AddressFamily, SocketType.Dgram, ProtocolType.Udp))
            {
                socket.SendTo(bytes, endPoint);
            }
        }
    }
}
