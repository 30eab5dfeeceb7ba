using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Sockets;
using System.Threading;
using Basic.Device.Alarm;
using Basic.Protocols.Modbus;
using Gardalor.IpDevices.IO;
using Gardalor.RealTimeFrameProviding;
using MideDor.DevCon.BELRAVIO.Models.BELRAVIO_ERD.IO.Snmp;

namespace MideDor.DevCon.BELRAVIO.Models.BELRAVIO_ERD.IO
{
    /// <summary>
    /// 006 CameraDevicePlugin.cs registers it for the ERD board's streams. The board's inputs on the built alarm stream base,
    /// read as the vendor's SnmpClient (out) reads an SNMPv1 board: one GetNext request per input object of the ERD v1 profile
    /// (ErdV1Profile, out: 1.3.6.1.4.1.40418.2.2.3.1, .3, .4, .5, .6), an input active when its integer is 2; over UDP to the
    /// channel's address (its port, else SnmpPortDefinitions.SnmpPort), community "public" (README: chosen, given nowhere).
    /// </summary>
    internal class BelravioErdAlarmSubStream : AlarmSubStreamBase<List<DigitalPort>, IAlarmArea>
    {
        private static readonly string[] InputObjectIds =
        {
            "1.3.6.1.4.1.40418.2.2.3.1", "1.3.6.1.4.1.40418.2.2.3.3", "1.3.6.1.4.1.40418.2.2.3.4",
            "1.3.6.1.4.1.40418.2.2.3.5", "1.3.6.1.4.1.40418.2.2.3.6"
        };

        private const string Community = "public";

        private readonly string _host;
        private readonly int _port;
        private int _requestId;

        public BelravioErdAlarmSubStream(ConnectionParameters conParams, SubStreamParameters subParams)
            : base(conParams, subParams)
        {
            string[] parts = conParams.Address.Split(':');
            _host = parts[0];
            _port = parts.Length == 2 ? int.Parse(parts[1]) : SnmpPortDefinitions.SnmpPort;
            IOHelper = new ModbusIOHelper(OnInputSignalLevelChanged);
        }

        protected override AlarmType GetAlarmDataType(List<DigitalPort> alarmData)
        {
            return AlarmType.DigitalInput;
        }

        protected override List<DigitalPort> RecieveData(CancellationToken cancellationToken)
        {
            var inputs = new List<DigitalPort>();
            using (var udp = new UdpClient(_host, _port))
            {
                udp.Client.ReceiveTimeout = 5000;
                for (int i = 0; i < InputObjectIds.Length; i++)
                {
                    byte[] request = GetNextRequest(InputObjectIds[i], ++_requestId);
                    udp.Send(request, request.Length);
                    System.Net.IPEndPoint from = null;
                    inputs.Add(new DigitalPort(i, ReadInteger(udp.Receive(ref from)) == 2 ? 1 : 0));
                }
            }
            return inputs;
        }

        // SEQUENCE { version 0 (v1), community, GetNextRequest { request id, error 0, index 0, { { oid, NULL } } } }
        private static byte[] GetNextRequest(string oid, int requestId)
        {
            byte[] varbind = Tlv((byte)SnmpTypeCode.VariableBinding, Tlv((byte)SnmpTypeCode.ObjectId, EncodeOid(oid)), new byte[] { (byte)SnmpTypeCode.Null, 0 });
            byte[] pdu = Tlv((byte)ProtocolDataUnitCode.GetNextRequest, Integer(requestId), Integer(0), Integer(0), Tlv((byte)SnmpTypeCode.VariableBinding, varbind));
            return Tlv((byte)SnmpTypeCode.VariableBinding, Integer((int)ProtocolVersionCode.V1), Tlv((byte)SnmpTypeCode.OctetString, System.Text.Encoding.ASCII.GetBytes(Community)), pdu);
        }

        private static byte[] EncodeOid(string oid)
        {
            string[] ids = oid.Split('.');
            var bytes = new List<byte> { (byte)(int.Parse(ids[0]) * 40 + int.Parse(ids[1])) };
            for (int i = 2; i < ids.Length; i++)
            {
                uint id = uint.Parse(ids[i]);
                var part = new List<byte> { (byte)(id & 0x7F) };
                for (id >>= 7; id != 0; id >>= 7)
                    part.Insert(0, (byte)(0x80 | (id & 0x7F)));
                bytes.AddRange(part);
            }
            return bytes.ToArray();
        }

        private static byte[] Integer(int value)
        {
            byte[] big = BitConverter.GetBytes(value);
            Array.Reverse(big);
            int skip = 0;
            while (skip < 3 && ((big[skip] == 0 && big[skip + 1] < 0x80) || (big[skip] == 0xFF && big[skip + 1] >= 0x80)))
                skip++;
            var content = new byte[4 - skip];
            Array.Copy(big, skip, content, 0, content.Length);
            return Tlv((byte)SnmpTypeCode.Integer, content);
        }

        private static byte[] Tlv(byte tag, params byte[][] contents)
        {
            var body = new MemoryStream();
            foreach (byte[] content in contents)
                body.Write(content, 0, content.Length);
            var field = new MemoryStream();
            field.WriteByte(tag);
            int length = (int)body.Length;
            if (length < 0x80)
                field.WriteByte((byte)length);
            else
            {
                field.WriteByte(0x82);
                field.WriteByte((byte)(length >> 8));
                field.WriteByte((byte)length);
            }
            body.WriteTo(field);
            return field.ToArray();
        }

        // The answer's first variable binding's integer: message, its PDU, the bindings, the binding, then past the oid.
        private static int ReadInteger(byte[] answer)
        {
            int pos = 0;
            Enter(answer, ref pos);
            Skip(answer, ref pos);
            Skip(answer, ref pos);
            Enter(answer, ref pos);
            Skip(answer, ref pos);
            Skip(answer, ref pos);
            Skip(answer, ref pos);
            Enter(answer, ref pos);
            Enter(answer, ref pos);
            Skip(answer, ref pos);
            if (answer[pos] != (byte)SnmpTypeCode.Integer)
                return 0;
            int length = Enter(answer, ref pos);
            int value = (answer[pos] & 0x80) != 0 ? -1 : 0;
            for (int i = 0; i < length; i++)
                value = (value << 8) | answer[pos + i];
            return value;
        }

        private static int Enter(byte[] data, ref int pos)
        {
            pos++;
            int length = data[pos++];
            if (length >= 0x80)
            {
                int count = length & 0x7F;
                length = 0;
                for (int i = 0; i < count; i++)
                    length = (length << 8) | data[pos++];
            }
            return length;
        }

        private static void Skip(byte[] data, ref int pos)
        {
            int length = Enter(data, ref pos);
            pos += length;
        }
    }
}
