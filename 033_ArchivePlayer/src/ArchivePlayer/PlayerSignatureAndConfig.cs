using GUISDK;
using Gardalor.GUI.Common.ClientConfig;

namespace Gardalor.GUI.Common.ClientConfig
{
    /// <summary>A client configuration that is no server's (033's player reads a local archive): it holds no settings.</summary>
    public class DummyClientConfigProvider
    {
    }
}

namespace Gardalor.GUI.Security.DigitalSignature
{
    /// <summary>Signs the files an export writes (033's player hands it to ArchiveExport).</summary>
    public interface IDigitalSignatureService
    {
    }

    /// <summary>The signing of exported files over the client's configuration, telling the user through its service.</summary>
    public class DigitalSignatureService : IDigitalSignatureService
    {
        private readonly DummyClientConfigProvider _clientConfigProvider;
        private readonly IUserInteractiveService _userInteractiveService;

        public DigitalSignatureService(DummyClientConfigProvider clientConfigProvider, IUserInteractiveService userInteractiveService)
        {
            _clientConfigProvider = clientConfigProvider;
            _userInteractiveService = userInteractiveService;
        }
    }
}
