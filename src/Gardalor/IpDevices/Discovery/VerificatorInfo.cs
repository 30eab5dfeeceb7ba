namespace Gardalor.IpDevices.Discovery
{
    /// <summary>A verificator that describes its checks in a line of text (the ONVIF verificator: its flags).</summary>
    public interface IVerificatorInfo
    {
        string Info { get; }
    }

    /// <summary>A verificator that orders itself among the others of its kits (through its comparer).</summary>
    public interface IVerificatorPriority : System.IComparable<IDeviceVerificator>
    {
    }
}
