/*
 * Chooses how sound frames reach the device when the provider starts. OnStart builds a
 * FrameClient. If a probe GET to the audio CGI answers with an audio Content-Type, it builds a
 * SoundClient. Otherwise it builds a VideoClient with the device's channel count. OnSoundFrame
 * forwards each frame to that client, and OnStop disposes it.
 */
using System;
using System.Linq;
using Gardalor.RealTimeFrameProviding;
using Gardalor.Frames.Video;
using Gardalor.Frames.Sound;
using System.Threading;

class SoundFrameProvider : FrameProviderBase
{
    private readonly AudioSupportChecker _audioSupportChecker;
    private readonly DeviceInfoProvider _deviceInfoProvider;
    /// <summary>
    /// This field is set only in OnStart, so OnSoundFrame and OnStop depend on OnStart having run
    /// first.
    /// </summary>
    private FrameClient _client;

    public SoundFrameProvider(ConnectionParameters conParams, SubStreamParameters subParams)
        : base(conParams, subParams)
    {
        _audioSupportChecker = new AudioSupportChecker(conParams);
        _deviceInfoProvider = new DeviceInfoProvider(conParams, null);
    }

    protected override bool OnStart(CancellationToken cancellationToken)
    {
        _client = CreateClient();
        return true;
    }

    protected override void OnStop()
    {
        _client.Dispose();
    }

    protected override void OnSoundFrame(RawSoundFrame frame)
    {
        _client.SendSoundFrame(frame);
    }

    private FrameClient CreateClient()
    {
        var isHttpSupported = _audioSupportChecker.IsHttpAudioSupported();
        // The channel count is read before the branch, but only the VideoClient path uses it.
        var chainsCount = _deviceInfoProvider.GetChannelsCount();
        if (isHttpSupported == true)
        {
            return SoundClient.CreateInitializedClient(this.ConParams, ByteRefFactory);
        }
        return VideoClient.CreateInitializedClient(this.ConParams, chainsCount, ByteRefFactory);
    }
}

internal class AudioSupportChecker
{
    private readonly ConnectionParameters _conParams;

    public AudioSupportChecker(ConnectionParameters conParams)
    {
        _conParams = conParams;
    }

    public bool IsHttpAudioSupported()
    {
        try
        {
            var request = new RequestSettings(_conParams, "/cgi-bin/audio.cgi?action=getAudio&httptype=singlepart&channel=1");
            var webRequest = WebRequestFactory.CreateGetRequest(request);
            using (var response = webRequest.GetResponse())
            {
                var contentTypeHeaders = response.Headers.GetValues("Content-Type");
                // ?. together with == true turns a missing Content-Type header into false. Any
                // header value in which NumberParser.Contains finds audio counts as support.
                var isHttpAudio = contentTypeHeaders?.Any(contentTypeHeader => NumberParser.Contains(contentTypeHeader, "audio")) == true;
                response.Close();
                return isHttpAudio;
            }
        }
        catch (Exception e)
        {
            // Any failure of the probe counts as no HTTP audio, which sends CreateClient down the
            // VideoClient path.
            Logger.Error(e, "Can't get HTTP audio support. Assuming it's not supported");
            return false;
        }
    }
}
