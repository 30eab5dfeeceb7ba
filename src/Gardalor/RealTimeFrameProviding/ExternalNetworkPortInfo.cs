namespace Gardalor.RealTimeFrameProviding
{
    /// <summary>
    /// The port a device's service is reached on (keyed by the service's default port): the value, and whether
    /// it was set from outside (port forwarding) rather than left at the default.
    /// </summary>
    [System.Serializable]
    [GardalorSerializable]
    public class ExternalNetworkPortInfo
    {
        public ExternalNetworkPortInfo(int portValue, bool isExternallyDefined)
        {
            PortValue = portValue;
            IsExternallyDefined = isExternallyDefined;
        }

        public int PortValue { get; }

        public bool IsExternallyDefined { get; }

        public override string ToString()
        {
            return PortValue + (IsExternallyDefined ? " (external)" : " (default)");
        }
    }
}
