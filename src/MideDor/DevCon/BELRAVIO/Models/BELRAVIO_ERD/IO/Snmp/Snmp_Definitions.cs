namespace MideDor.DevCon.BELRAVIO.Models.BELRAVIO_ERD.IO.Snmp
{
    /// <summary>
    /// Each value is the tag byte that opens the PDU in its BER encoding. GetBulkRequest (0xA5)
    /// belongs to v2c and is not valid under V1.
    /// </summary>
    public enum ProtocolDataUnitCode
    {
        /// <summary>
        /// The get next request.
        /// </summary>
        GetNextRequest = 0xA1,

        /// <summary>
        /// The get response.
        /// </summary>
        GetResponse = 0xA2,

        /// <summary>
        /// The set request.
        /// </summary>
        SetRequest = 0xA3,

        /// <summary>
        /// The get bulk request.
        /// </summary>
        GetBulkRequest = 0xA5
    }

    /// <summary>
    /// Each value is one less than its name: V1 goes on the wire as 0 and V2C as 1.
    /// </summary>
    public enum ProtocolVersionCode
    {
        /// <summary>
        /// The v 1.
        /// </summary>
        V1 = 0,

        /// <summary>
        /// The v 2 c.
        /// </summary>
        V2C = 1
    }

    /// <summary>
    /// These are ASN.1 type tags. VariableBinding uses the SEQUENCE tag 0x30, which wraps each name
    /// and value pair.
    /// </summary>
    public enum SnmpTypeCode
    {
        /// <summary>
        /// The unknown.
        /// </summary>
        Unknown = 0x0,

        /// <summary>
        /// The integer.
        /// </summary>
        Integer = 0x2,

        /// <summary>
        /// The octet string.
        /// </summary>
        OctetString = 0x4,

        /// <summary>
        /// The null.
        /// </summary>
        Null = 0x5,

        /// <summary>
        /// The object id.
        /// </summary>
        ObjectId = 0x6,

        /// <summary>
        /// The variable binding.
        /// </summary>
        VariableBinding = 0x30
    }


    
}

// The ERD type's SNMP port, which 006 CameraDevicePlugin.cs registers.
/// <summary>
/// Дескрипторы сетевых портов для обмена по протоколу SNMPv1.
/// </summary>
public static class SnmpPortDefinitions
{
    /// <summary>
    /// Номер UDP-порта, который используется для обмена запросами и ответами по протоколу SNMPv1.
    /// </summary>
    public const int SnmpPort = 161;

    /// <summary>
    /// Дескриптор порта межсетевого экрана для обмена по протоколу SNMPv1.
    /// </summary>
    public static readonly Gardalor.IpDevices.NetworkPorts.ExternalNetworkPortDescriptor AuthPortDescriptor =
        new Gardalor.IpDevices.NetworkPorts.ExternalNetworkPortDescriptor(SnmpPort, SnmpPort, "WapaAuthPortName", "WapaAuthPortComment", Gardalor.IpDevices.NetworkPorts.NetworkPortType.ListenedFirewallBlocked, System.Net.Sockets.ProtocolType.Udp);
}
