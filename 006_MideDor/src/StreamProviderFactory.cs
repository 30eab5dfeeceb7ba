using Gardalor.RealTimeFrameProviding;
// Its base is the PSIA PTZ controller with the CreateClient hook, the built PsiaPtzControl (PsiaPtzController.2.cs is
// its older version, without the hook).
using PsiaPtzController = PsiaPtzControl;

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
