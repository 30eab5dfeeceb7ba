using Gardalor.RealTimeFrameProviding;

internal class StreamProviderFactory : PsiaPtzController
{
    public StreamProviderFactory(ConnectionParameters conParams) : base(conParams)
    {
    }

    protected override PsiaChannelProvider CreateClient()
    {
        // This controller uses an IsapiBaseProvider as its channel provider instead of the default
        // client.
        return new IsapiBaseProvider(ConParams, null);
    }
}
