using Gardalor.RealTimeFrameProviding;

internal class PortOverrideCameraService : PsiaStreamProvider
{
    public PortOverrideCameraService(ConnectionParameters conParams, SubStreamParameters subParams) : base(conParams, subParams) { }

    protected override PsiaChannelProvider CreateStreamClient()
    {
        // The provider is built from the inherited connection parameters, with null passed as the
        // second argument.
        return new IsapiBaseProvider(conParams, null);
    }

    /// <summary>
    /// The channel number is fixed and does not depend on the connection or sub-stream parameters.
    /// </summary>
    protected override int GetTcpPort()
    {
        return 0x22a;
    }
}
