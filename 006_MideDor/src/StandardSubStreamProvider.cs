/// <summary>
/// Sound sub-stream provider that uses IsapiChannelProvider as its stream client, so channel lists
/// come from the ISAPI InputProxy request.
/// </summary>
public class StandardSubStreamProvider : SoundSubStreamProvider {
    public StandardSubStreamProvider(Gardalor.RealTimeFrameProviding.ConnectionParameters conParams, Gardalor.RealTimeFrameProviding.SubStreamParameters subParams) : base(conParams, subParams) {
    }
    protected override PsiaChannelProvider CreateStreamClient() {
        return new IsapiChannelProvider(base.ConParams, null);
    }
}
