// Stands in for Lextm.SharpSnmpLib (not served): the SNMP data types the workflow's trap notification
// builds, each encoding itself in real BER (X.690): tag, definite length, contents.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace Lextm.SharpSnmpLib
{
    public enum VersionCode
    {
        V1 = 0,
        V2 = 1,
        V3 = 3
    }

    /// <summary>A value that SNMP carries: its BER encoding.</summary>
    public interface ISnmpData
    {
        byte[] ToBytes();
    }

    internal static class Ber
    {
        public static byte[] Encode(byte tag, byte[] contents)
        {
            var s = new MemoryStream();
            s.WriteByte(tag);
            var n = contents.Length;
            if (n < 0x80)
            {
                s.WriteByte((byte)n);
            }
            else
            {
                var length = new List<byte>();
                for (; n > 0; n >>= 8) { length.Insert(0, (byte)n); }
                s.WriteByte((byte)(0x80 | length.Count));
                s.Write(length.ToArray(), 0, length.Count);
            }
            s.Write(contents, 0, contents.Length);
            return s.ToArray();
        }

        public static byte[] Sequence(byte tag, IEnumerable<ISnmpData> items) => Encode(tag, items.SelectMany(i => i.ToBytes()).ToArray());

        /// <summary>Two's complement, big-endian, in the fewest bytes.</summary>
        public static byte[] Integer(long value)
        {
            var bytes = new List<byte>();
            do
            {
                bytes.Insert(0, (byte)value);
                value >>= 8;
            }
            while (!((value == 0 && (bytes[0] & 0x80) == 0) || (value == -1 && (bytes[0] & 0x80) != 0)));
            return bytes.ToArray();
        }
    }

    public sealed class Integer32 : ISnmpData
    {
        private readonly int value;

        public Integer32(int value) { this.value = value; }

        public byte[] ToBytes() => Ber.Encode(0x02, Ber.Integer(value));

        public override string ToString() => value.ToString();
    }

    /// <summary>TimeTicks: hundredths of a second, unsigned.</summary>
    public sealed class TimeTicks : ISnmpData
    {
        private readonly uint value;

        public TimeTicks(uint value) { this.value = value; }

        public byte[] ToBytes() => Ber.Encode(0x43, Ber.Integer(value));
    }

    public sealed class OctetString : ISnmpData
    {
        private readonly byte[] raw;

        /// <summary>
        /// A null text becomes an empty octet string in this stub, where the library's OctetString
        /// throws ArgumentNullException.
        /// </summary>
        public OctetString(string text) { raw = Encoding.UTF8.GetBytes(text ?? string.Empty); }

        public byte[] ToBytes() => Ber.Encode(0x04, raw);

        public override string ToString() => Encoding.UTF8.GetString(raw);
    }

    public sealed class ObjectIdentifier : ISnmpData
    {
        private readonly uint[] ids;

        public ObjectIdentifier(uint[] id)
        {
            if (id == null) { throw new ArgumentNullException(nameof(id)); }
            if (id.Length < 2 || id[0] > 2 || (id[0] < 2 && id[1] > 39)) { throw new ArgumentException("The identifier needs two valid first arcs.", nameof(id)); }
            ids = id.ToArray();
        }

        public byte[] ToBytes()
        {
            var contents = new List<byte>();
            // The first two arcs share one sub-identifier; each sub-identifier is base 128, high bit = more follows.
            foreach (var arc in new[] { ids[0] * 40 + ids[1] }.Concat(ids.Skip(2)))
            {
                var group = new List<byte> { (byte)(arc & 0x7F) };
                for (var rest = arc >> 7; rest > 0; rest >>= 7) { group.Insert(0, (byte)(0x80 | (rest & 0x7F))); }
                contents.AddRange(group);
            }
            return Ber.Encode(0x06, contents.ToArray());
        }

        public override string ToString() => string.Join(".", ids);
    }

    /// <summary>A variable binding: an identifier and its value.</summary>
    public sealed class Variable : ISnmpData
    {
        public Variable(ObjectIdentifier id, ISnmpData data)
        {
            Id = id ?? throw new ArgumentNullException(nameof(id));
            Data = data ?? throw new ArgumentNullException(nameof(data));
        }

        public ObjectIdentifier Id { get; }

        public ISnmpData Data { get; }

        public byte[] ToBytes() => Ber.Sequence(0x30, new[] { Id, Data });
    }
}
