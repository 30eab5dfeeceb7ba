// Stand-in for the SharpSnmpLib package (not served here): the SNMP data the monitoring server's traps carry (octet
// strings, object identifiers, variable bindings, scalar MIB objects) in BER, and an SNMPv1 trap sent over UDP.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;

namespace Lextm.SharpSnmpLib
{
    /// <summary>A value that writes itself in BER.</summary>
    public interface ISnmpData
    {
        void AppendBytesTo(Stream stream);
    }

    internal static class Ber
    {
        public static void Write(Stream stream, byte tag, byte[] content)
        {
            stream.WriteByte(tag);
            if (content.Length < 0x80)
                stream.WriteByte((byte)content.Length);
            else
            {
                var length = BitConverter.GetBytes(content.Length).Reverse().SkipWhile(b => b == 0).ToArray();
                stream.WriteByte((byte)(0x80 | length.Length));
                stream.Write(length, 0, length.Length);
            }
            stream.Write(content, 0, content.Length);
        }

        public static byte[] Integer(long value)
        {
            var bytes = new List<byte>();
            do
            {
                bytes.Insert(0, (byte)value);
                value >>= 8;
            }
            while (!(value == 0 && bytes[0] < 0x80 || value == -1 && bytes[0] >= 0x80));
            return bytes.ToArray();
        }

        public static byte[] Unsigned(uint value)
        {
            var bytes = Integer(value);
            return bytes;
        }

        public static byte[] Encode(Action<Stream> write)
        {
            using (var stream = new MemoryStream())
            {
                write(stream);
                return stream.ToArray();
            }
        }
    }

    public sealed class OctetString : ISnmpData
    {
        private readonly byte[] _raw;

        public OctetString(string text)
        {
            _raw = Encoding.UTF8.GetBytes(text ?? string.Empty);
        }

        public void AppendBytesTo(Stream stream)
        {
            Ber.Write(stream, 0x04, _raw);
        }

        public override string ToString()
        {
            return Encoding.UTF8.GetString(_raw);
        }
    }

    public sealed class ObjectIdentifier : ISnmpData
    {
        private readonly uint[] _numbers;

        public ObjectIdentifier(uint[] numbers)
        {
            if (numbers == null || numbers.Length < 2)
                throw new ArgumentException("An object identifier has two numbers at least.", "numbers");
            _numbers = numbers;
        }

        public ObjectIdentifier(string dotted)
            : this(dotted.Split('.').Select(uint.Parse).ToArray())
        {
        }

        public uint[] ToNumerical()
        {
            return (uint[])_numbers.Clone();
        }

        public void AppendBytesTo(Stream stream)
        {
            Ber.Write(stream, 0x06, Ber.Encode(s =>
            {
                s.WriteByte((byte)(_numbers[0] * 40 + _numbers[1]));
                foreach (var number in _numbers.Skip(2))
                {
                    var groups = new List<byte> { (byte)(number & 0x7F) };
                    for (var rest = number >> 7; rest != 0; rest >>= 7)
                        groups.Insert(0, (byte)(0x80 | (rest & 0x7F)));
                    s.Write(groups.ToArray(), 0, groups.Count);
                }
            }));
        }

        public override string ToString()
        {
            return string.Join(".", _numbers);
        }
    }

    /// <summary>A variable binding: an object and its value.</summary>
    public sealed class Variable
    {
        public Variable(ObjectIdentifier id, ISnmpData data)
        {
            Id = id;
            Data = data;
        }

        public ObjectIdentifier Id { get; private set; }

        public ISnmpData Data { get; private set; }
    }

    /// <summary>The generic trap codes of SNMPv1.</summary>
    public enum GenericCode
    {
        ColdStart = 0,
        WarmStart = 1,
        LinkDown = 2,
        LinkUp = 3,
        AuthenticationFailure = 4,
        EgpNeighborLoss = 5,
        EnterpriseSpecific = 6,
    }
}

namespace Lextm.SharpSnmpLib.Objects
{
    /// <summary>A scalar object of a MIB: its identifier and value, as a variable binding.</summary>
    public abstract class ScalarObject
    {
        protected ScalarObject(ObjectIdentifier id)
        {
            Id = id;
        }

        protected ScalarObject(string dotted, int index)
            : this(new ObjectIdentifier(dotted + "." + index))
        {
        }

        public ObjectIdentifier Id { get; private set; }

        public abstract ISnmpData Data { get; set; }

        public Variable Variable
        {
            get { return new Variable(Id, Data); }
        }
    }
}

namespace Lextm.SharpSnmpLib.Pipeline
{
}

namespace Lextm.SharpSnmpLib.Messaging
{
    public static class Messenger
    {
        /// <summary>Sends an SNMPv1 trap (RFC 1157) to the receiver by UDP.</summary>
        public static void SendTrapV1(IPEndPoint receiver, IPAddress agent, OctetString community, ObjectIdentifier enterprise,
                                      GenericCode generic, int specific, uint timestamp, IList<Variable> variables)
        {
            var agentBytes = agent != null && agent.AddressFamily == AddressFamily.InterNetwork ? agent.GetAddressBytes() : new byte[4];
            var bindings = Ber.Encode(s =>
            {
                foreach (var variable in variables)
                    Ber.Write(s, 0x30, Ber.Encode(b =>
                    {
                        variable.Id.AppendBytesTo(b);
                        variable.Data.AppendBytesTo(b);
                    }));
            });
            var pdu = Ber.Encode(s =>
            {
                enterprise.AppendBytesTo(s);
                Ber.Write(s, 0x40, agentBytes);
                Ber.Write(s, 0x02, Ber.Integer((int)generic));
                Ber.Write(s, 0x02, Ber.Integer(specific));
                Ber.Write(s, 0x43, Ber.Unsigned(timestamp));
                Ber.Write(s, 0x30, bindings);
            });
            var message = Ber.Encode(s => Ber.Write(s, 0x30, Ber.Encode(m =>
            {
                Ber.Write(m, 0x02, Ber.Integer(0));
                community.AppendBytesTo(m);
                Ber.Write(m, 0xA4, pdu);
            })));
            using (var udp = new UdpClient(receiver.AddressFamily))
                udp.Send(message, message.Length, receiver);
        }
    }
}
