// Stand-in for LumiSoft.Net's STUN client (LumiSoft.Net.STUN.Client; no package is served): one RFC 5389 binding request.
using System;
using System.Net;
using System.Net.Sockets;

namespace LumiSoft.Net.STUN.Client
{
    /// <summary>What the STUN test found of the way to the internet.</summary>
    public enum STUN_NetType
    {
        UdpBlocked,
        OpenInternet,
        SymmetricUdpFirewall,
        FullCone,
        RestrictedCone,
        PortRestrictedCone,
        Symmetric
    }

    public class STUN_Result
    {
        public STUN_Result(STUN_NetType netType, IPEndPoint publicEndPoint)
        {
            NetType = netType;
            PublicEndPoint = publicEndPoint;
        }

        public STUN_NetType NetType { get; }

        /// <summary>The address the STUN server saw the request come from; null when UDP is blocked.</summary>
        public IPEndPoint PublicEndPoint { get; }
    }

    /// <summary>
    /// Sends a binding request from the socket and reads the mapped address of the answer (XOR-MAPPED-ADDRESS, else
    /// MAPPED-ADDRESS). Only the binding test is made: the mapped address equal to the socket's own is OpenInternet,
    /// another one PortRestrictedCone; no answer within 3 tries of 1 s is UdpBlocked.
    /// </summary>
    public static class STUN_Client
    {
        private const uint MagicCookie = 0x2112A442;

        public static STUN_Result Query(string host, int port, Socket socket)
        {
            var addresses = Dns.GetHostAddresses(host);
            var server = new IPEndPoint(Array.Find(addresses, a => a.AddressFamily == AddressFamily.InterNetwork) ?? addresses[0], port);
            var transactionId = new byte[12];
            new Random().NextBytes(transactionId);
            var request = new byte[20];
            request[1] = 0x01;
            WriteUInt32(request, 4, MagicCookie);
            Buffer.BlockCopy(transactionId, 0, request, 8, 12);
            var buffer = new byte[1024];
            for (var attempt = 0; attempt < 3; attempt++)
            {
                socket.SendTo(request, server);
                var deadline = DateTime.UtcNow.AddSeconds(1);
                while (DateTime.UtcNow < deadline)
                {
                    if (!socket.Poll(100000, SelectMode.SelectRead))
                        continue;
                    EndPoint from = new IPEndPoint(IPAddress.Any, 0);
                    var length = socket.ReceiveFrom(buffer, ref from);
                    var mapped = ReadMappedAddress(buffer, length, transactionId);
                    if (mapped == null)
                        continue;
                    var local = (IPEndPoint)socket.LocalEndPoint;
                    return new STUN_Result(mapped.Equals(local) ? STUN_NetType.OpenInternet : STUN_NetType.PortRestrictedCone, mapped);
                }
            }
            return new STUN_Result(STUN_NetType.UdpBlocked, null);
        }

        private static IPEndPoint ReadMappedAddress(byte[] message, int length, byte[] transactionId)
        {
            // A binding success answer (0x0101) to this request's transaction.
            if (length < 20 || message[0] != 0x01 || message[1] != 0x01)
                return null;
            for (var i = 0; i < 12; i++)
                if (message[8 + i] != transactionId[i])
                    return null;
            IPEndPoint mapped = null;
            var offset = 20;
            while (offset + 4 <= length)
            {
                var type = (message[offset] << 8) | message[offset + 1];
                var size = (message[offset + 2] << 8) | message[offset + 3];
                var value = offset + 4;
                if (value + size > length)
                    break;
                if (size >= 8 && message[value + 1] == 0x01 && (type == 0x0020 || type == 0x0001 && mapped == null))
                {
                    var xor = type == 0x0020;
                    var mappedPort = ((message[value + 2] << 8) | message[value + 3]) ^ (xor ? (int)(MagicCookie >> 16) : 0);
                    var address = new byte[4];
                    for (var i = 0; i < 4; i++)
                        address[i] = (byte)(message[value + 4 + i] ^ (xor ? (byte)(MagicCookie >> (24 - 8 * i)) : 0));
                    mapped = new IPEndPoint(new IPAddress(address), mappedPort);
                    if (xor)
                        return mapped;
                }
                offset = value + ((size + 3) & ~3);
            }
            return mapped;
        }

        private static void WriteUInt32(byte[] buffer, int offset, uint value)
        {
            buffer[offset] = (byte)(value >> 24);
            buffer[offset + 1] = (byte)(value >> 16);
            buffer[offset + 2] = (byte)(value >> 8);
            buffer[offset + 3] = (byte)value;
        }
    }
}
