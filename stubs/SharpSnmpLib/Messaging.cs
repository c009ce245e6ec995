// Stands in for Lextm.SharpSnmpLib.Messaging (not served): the SNMPv2c trap message, encoded in BER
// as RFC 3416 lays it out.
using System.Collections.Generic;
using System.Linq;

namespace Lextm.SharpSnmpLib.Messaging
{
    public sealed class TrapV2Message
    {
        private static readonly ObjectIdentifier sysUpTime = new ObjectIdentifier(new uint[] { 1, 3, 6, 1, 2, 1, 1, 3, 0 });
        private static readonly ObjectIdentifier snmpTrapOid = new ObjectIdentifier(new uint[] { 1, 3, 6, 1, 6, 3, 1, 1, 4, 1, 0 });

        public TrapV2Message(int requestId, VersionCode version, OctetString community, ObjectIdentifier enterprise, uint time, IList<Variable> variables)
        {
            RequestId = requestId;
            Version = version;
            Community = community;
            Enterprise = enterprise;
            TimeStamp = time;
            // A null variables list becomes an empty one in this stub, where the library's
            // TrapV2Message throws ArgumentNullException.
            Variables = variables ?? new List<Variable>();
        }

        public int RequestId { get; }
        public VersionCode Version { get; }
        public OctetString Community { get; }
        public ObjectIdentifier Enterprise { get; }
        public uint TimeStamp { get; }
        public IList<Variable> Variables { get; }

        /// <summary>Message ::= SEQUENCE { version, community, SNMPv2-Trap-PDU [7] { request-id, error-status, error-index,
        /// bindings: sysUpTime.0, snmpTrapOID.0, then the variables } }.</summary>
        public byte[] ToBytes()
        {
            var bindings = new List<ISnmpData> { new Variable(sysUpTime, new TimeTicks(TimeStamp)), new Variable(snmpTrapOid, Enterprise) };
            bindings.AddRange(Variables);
            var pdu = Ber.Sequence(0xA7, new ISnmpData[] { new Integer32(RequestId), new Integer32(0), new Integer32(0), new Raw(Ber.Sequence(0x30, bindings)) });
            return Ber.Sequence(0x30, new ISnmpData[] { new Integer32((int)Version), Community, new Raw(pdu) });
        }

        private sealed class Raw : ISnmpData
        {
            private readonly byte[] bytes;
            public Raw(byte[] bytes) { this.bytes = bytes; }
            public byte[] ToBytes() => bytes;
        }
    }
}
