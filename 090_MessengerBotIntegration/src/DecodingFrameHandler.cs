/*
 * Supplies messenger request processing with the latest decoded frame of the requested channel,
 * turned into a Bitmap and paired with its frame time.
 */
using System.Threading.Tasks;
using Gardalor;
using Gardalor.Common;
using Gardalor.Common.JS.ModelsDTO;
using Gardalor.Common.Lib.Extensions;
using Gardalor.Common.Network;
using Gardalor.Common.Services;
using Gardalor.Common.Therads;
using Gardalor.Config;
using Gardalor.ConfigProviding;
using Gardalor.MessengerBotIntegration;
using Gardalor.MessengerBotIntegration.DataTransferObject;
using Microsoft.AspNet.SignalR.Client.Hubs;

internal class DecodingFrameHandler : MessengerRequestProcessorBase
{
    private readonly DecodingFrameProvider _decodingFrameProvider;
    public DecodingFrameHandler(
        ICommonConfigReader commonConfigReader,
        ISingleServerConfigReader singleServerConfigReader,
        IMessengerBotConnector botServiceConnection,
        DecodingFrameProvider decodingFrameProvider
    ) : base(
        commonConfigReader,
        singleServerConfigReader,
        botServiceConnection
    )
    {
        _decodingFrameProvider = decodingFrameProvider;
    }

    protected override Task<FrameWithDateDisposibleWrapper> GetFrameAsync(MessengerRequestParameters requestParameters)
    {
        // When the provider has no frame for the channel, the method returns a completed task
        // holding a null wrapper instead of throwing.
        if (!_decodingFrameProvider.TryGetFrame(requestParameters.ChannelId, out DecodingFrameSession frame))
        {
            return Task.FromResult((FrameWithDateDisposibleWrapper)null);
        }

        // The session is disposed once its bytes and time have been read, so the wrapper does not
        // depend on it.
        using (frame)
        {
            // The MemoryStream is not disposed, because a Bitmap created from a stream needs that
            // stream to stay open for the Bitmap's lifetime.
            return Task.FromResult(new FrameWithDateDisposibleWrapper(new System.Drawing.Bitmap(new System.IO.MemoryStream(frame.GetFrameBytes())), frame.FrameTime));
        }
    }
}
