/*
 * Sends SNMPv1 traps describing a channel's or a server's state to the address and port held in
 * AgentMain. Both senders follow the same path: find the local address with getCurrentIPAddress,
 * read the target under a lock, build a list of scalar-object variables whose values are strings,
 * and call Messenger.SendTrapV1 with community "public" and an enterprise OID that differs only in
 * its last element. Every failure is logged and swallowed, so callers never see an exception from
 * a trap.
 */
namespace Gardalor.MonitoringServer
{
    using Lextm.SharpSnmpLib;
    using Lextm.SharpSnmpLib.Messaging;
    using Lextm.SharpSnmpLib.Objects;
    using Lextm.SharpSnmpLib.Pipeline;
    using MonitoringCommon.Snmp;

    using System;
    using System.Collections.Generic;
    using System.Net;

    public static class SNMPTrapSender
    {
        public static void sendSNMPTrapForChannel(string guid, bool isRtAvailable, bool isArchAvailable, string ip, string serverUrl)
        {
            try
            {
                // The local address goes into the trap's agent-address field; getCurrentIPAddress
                // may return null or loopback.
                System.Net.IPAddress senderIp = getCurrentIPAddress();

                string SnmpIP = string.Empty;
                int SnmpPort = 0;
                // Address and port are read together under a lock on AgentMain.SnmpIP, the same
                // lock the server sender takes.
                lock (AgentMain.SnmpIP)
                {
                    SnmpIP = AgentMain.SnmpIP;
                    SnmpPort = AgentMain.SnmpPort;
                }

                // An empty or malformed address makes IPAddress.Parse throw, which the catch below
                // logs; no trap is sent then.
                IPAddress address = IPAddress.Parse(SnmpIP);
                List<Variable> variables = new List<Variable>();

                mcChannelGuid Guid = new mcChannelGuid(1, new OctetString(guid));
                variables.Add(((ScalarObject)Guid).Variable);
                // Booleans travel as the strings "True" or "False" from bool.ToString.
                mcRTAvailable RTAvailable = new mcRTAvailable(1, new OctetString(isRtAvailable.ToString()));
                variables.Add(((ScalarObject)RTAvailable).Variable);
                mcArchiveAvailable ArchiveAvailable = new mcArchiveAvailable(1, new OctetString(isArchAvailable.ToString()));
                variables.Add(((ScalarObject)ArchiveAvailable).Variable);
                // Null ip and serverUrl are sent as empty strings.
                if (ip == null)
                {
                    ip = string.Empty;
                }

                mcChannelIP ChannelIP = new mcChannelIP(1, new OctetString(ip));
                variables.Add(((ScalarObject)ChannelIP).Variable);
                if (serverUrl == null)
                {
                    serverUrl = string.Empty;
                }

                mcServerUrl ServerUrl = new mcServerUrl(1, new OctetString(serverUrl));
                variables.Add(((ScalarObject)ServerUrl).Variable);

                // Generic code ColdStart with specific code and timestamp both 0; channel traps
                // use enterprise OID 1.3.6.1.3.1.2, server traps 1.3.6.1.3.1.1.
                Messenger.SendTrapV1(new IPEndPoint(address,
                    SnmpPort),
                    senderIp,
                    new OctetString("public"),
                    new ObjectIdentifier(new uint[] { 1, 3, 6, 1, 3, 1, 2 }),//между [] находится outerOID, то есть "outerpart alarmOID для NMS"
                    GenericCode.ColdStart,
                    0,
                    0,
                    variables);
            }
            catch (Exception ex)
            {
                ErrorLog.Write(ex, "Ошибка при отправке snmp trap для канала");
            }
        }

        /// <summary>
        /// Sends the server trap with variables in this order: URL, availability, CPU, RAM and
        /// alarm text.
        /// </summary>
        public static void SendSNMPTrapForServer(string serverUrl, bool isServerAvailable, int CPU, int RAM, string alarm)
        {
            try
            {
                IPAddress senderIp = getCurrentIPAddress();

                string SnmpIP = string.Empty;
                int SnmpPort = 0;
                lock (AgentMain.SnmpIP)
                {
                    SnmpIP = AgentMain.SnmpIP;
                    SnmpPort = AgentMain.SnmpPort;
                }

                IPAddress address = IPAddress.Parse(SnmpIP);
                List<Variable> variables = new List<Variable>();

                mcServerUrl ServerUrl = new mcServerUrl(1, new OctetString(serverUrl));
                variables.Add(((ScalarObject)ServerUrl).Variable);
                mcServerAvailable ServerAvailable = new mcServerAvailable(1, new OctetString(isServerAvailable.ToString()));
                variables.Add(((ScalarObject)ServerAvailable).Variable);

                string cpuStr = string.Empty;
                string ramStr = string.Empty;
                // CPU and RAM numbers are sent only for an available server; otherwise both are
                // empty strings whatever values were passed.
                if (isServerAvailable)
                {
                    cpuStr = CPU.ToString();
                    ramStr = RAM.ToString();
                }

                mcServerCPU ServerCPU = new mcServerCPU(1, new OctetString(cpuStr));
                variables.Add(((ScalarObject)ServerCPU).Variable);
                mcServerRAM ServerRAM = new mcServerRAM(1, new OctetString(ramStr));
                variables.Add(((ScalarObject)ServerRAM).Variable);
                mcServerAlarm Alarm = new mcServerAlarm(1, new OctetString(alarm));
                variables.Add(((ScalarObject)Alarm).Variable);

                Messenger.SendTrapV1(new IPEndPoint(address,
                    SnmpPort),
                    senderIp,
                    new OctetString("public"),
                    new ObjectIdentifier(new uint[] { 1, 3, 6, 1, 3, 1, 1 }),//между [] находится outerOID, то есть "outerpart alarmOID для NMS"
                    GenericCode.ColdStart,
                    0,
                    0,
                    variables);
            }
            catch (Exception ex)
            {
                ErrorLog.Write(ex, "Ошибка при отправке snmp trap для сервера");
            }
        }

        /// <summary>
        /// Takes the first interface returned by GetAllNetworkInterfaces and returns its first
        /// unicast address that is not IPv6, or null when it has none.
        /// </summary>
        public static System.Net.IPAddress getCurrentIPAddress()
        {
            try
            {
                System.Net.IPAddress currentip = null;

                foreach (System.Net.NetworkInformation.UnicastIPAddressInformation ip in System.Net.NetworkInformation.NetworkInterface.GetAllNetworkInterfaces()[0].GetIPProperties().UnicastAddresses)
                {
                    if (ip.Address.AddressFamily != System.Net.Sockets.AddressFamily.InterNetworkV6)
                    {
                        currentip = ip.Address;
                        break;
                    }
                }

                return currentip;
            }
            catch (Exception ex)
            {
                // Any exception, including the index error when no interface exists, is logged and
                // loopback is returned.
                ErrorLog.Write(ex, "Ошибка в функции определения собственного ip-адреса");
                return IPAddress.Loopback;
            }
        }
    }
}
