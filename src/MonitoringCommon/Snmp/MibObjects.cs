using Lextm.SharpSnmpLib;
using Lextm.SharpSnmpLib.Objects;

namespace MonitoringCommon.Snmp
{
    // The monitoring server's MIB objects, as its traps carry them (SNMPTrapSender): under the enterprise of the trap
    // that carries them (1.3.6.1.3.1.1 the server's, 1.3.6.1.3.1.2 a channel's), numbered in the order the traps list
    // them (no file fixes their numbers), the instance index last; each holds its text value.

    /// <summary>The server's address.</summary>
    public sealed class mcServerUrl : ScalarObject
    {
        public mcServerUrl(int index, OctetString value)
            : base("1.3.6.1.3.1.1.1", index)
        {
            Data = value;
        }

        public override ISnmpData Data { get; set; }
    }

    /// <summary>Whether the server answers.</summary>
    public sealed class mcServerAvailable : ScalarObject
    {
        public mcServerAvailable(int index, OctetString value)
            : base("1.3.6.1.3.1.1.2", index)
        {
            Data = value;
        }

        public override ISnmpData Data { get; set; }
    }

    /// <summary>The server's processor load.</summary>
    public sealed class mcServerCPU : ScalarObject
    {
        public mcServerCPU(int index, OctetString value)
            : base("1.3.6.1.3.1.1.3", index)
        {
            Data = value;
        }

        public override ISnmpData Data { get; set; }
    }

    /// <summary>The server's memory use.</summary>
    public sealed class mcServerRAM : ScalarObject
    {
        public mcServerRAM(int index, OctetString value)
            : base("1.3.6.1.3.1.1.4", index)
        {
            Data = value;
        }

        public override ISnmpData Data { get; set; }
    }

    /// <summary>The server's alarm.</summary>
    public sealed class mcServerAlarm : ScalarObject
    {
        public mcServerAlarm(int index, OctetString value)
            : base("1.3.6.1.3.1.1.5", index)
        {
            Data = value;
        }

        public override ISnmpData Data { get; set; }
    }

    /// <summary>The channel's id.</summary>
    public sealed class mcChannelGuid : ScalarObject
    {
        public mcChannelGuid(int index, OctetString value)
            : base("1.3.6.1.3.1.2.1", index)
        {
            Data = value;
        }

        public override ISnmpData Data { get; set; }
    }

    /// <summary>Whether the channel's live video works.</summary>
    public sealed class mcRTAvailable : ScalarObject
    {
        public mcRTAvailable(int index, OctetString value)
            : base("1.3.6.1.3.1.2.2", index)
        {
            Data = value;
        }

        public override ISnmpData Data { get; set; }
    }

    /// <summary>Whether the channel's archive works.</summary>
    public sealed class mcArchiveAvailable : ScalarObject
    {
        public mcArchiveAvailable(int index, OctetString value)
            : base("1.3.6.1.3.1.2.3", index)
        {
            Data = value;
        }

        public override ISnmpData Data { get; set; }
    }

    /// <summary>The channel's camera address.</summary>
    public sealed class mcChannelIP : ScalarObject
    {
        public mcChannelIP(int index, OctetString value)
            : base("1.3.6.1.3.1.2.4", index)
        {
            Data = value;
        }

        public override ISnmpData Data { get; set; }
    }
}
