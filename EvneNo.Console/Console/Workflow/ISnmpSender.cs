/*
 * Sends a SharpSnmpLib TrapV2Message to a network EndPoint.
 */
using System.Net;
using Lextm.SharpSnmpLib.Messaging;

namespace EvneNo.Console.Workflow
{
    public interface ISnmpSender
    {
        void Send(TrapV2Message message, EndPoint endPoint);
    }
}
