/// <summary>
/// The decoding service as the main server's parts take it (the channels' frame decoding and the streams built on
/// the channels): FrameDecodingService under the name the server resolves it by.
/// </summary>
public interface IChannelBindingSource : FrameDecodingService
{
    FrameDecoder CreateCpuSyncDistributor(Gardalor.RealTimeFrameProviding.IRawFramesProvider rawFramesProvider, Gardalor.IpDevices.ChannelStreamTypes channelStreamType, IFrameSubscriber subscriber);
}
