/*
 * Provides an RTSP audio stream on port 554, using path /1 for the main stream and /2 otherwise.
 * When sound is enabled, InitializeSound reads the codec settings before the base initialization
 * runs. The first processed frame then installs a decoder matching that codec, and every frame is
 * handed on to the base provider.
 */
using Gardalor.Frames.Sound;
using Gardalor.RealTimeFrameProviding;
using Basic.Data;

public class SoundRtspStream : BaseAvStreamProvider
{
    AudioCodecSelector.AudioSettings audioInfo = null;

    public SoundRtspStream(Gardalor.RealTimeFrameProviding.ConnectionParameters conParams, SubStreamParameters subParams) :
        base(conParams, subParams)
    {
    }

    protected override string GetUrlSuffix()
    {
        if (subParams.StreamType != Gardalor.StreamTypes.Main)
        {
            return "/2";
        }

        return "/1";
    }

    protected override int GetPort()
    {
        return 554;
    }

    protected override bool InitializeSound()
    {
        if (conParams.IsSoundOn)
        {
            audioInfo = new AudioCodecSelector(conParams).GetSoundInfo();
        }

        return base.InitializeSound();
    }


    /// <summary>
    /// Set after the first frame even when the codec matches no case. The decoder is therefore
    /// chosen only once, and an unlisted codec leaves the existing reader unchanged.
    /// </summary>
    bool _soundVideoTrackFound = false;
    protected override void ProcessFrame(ByteDataChunk b, bool ifrm, double dts)
    {
        if (conParams.IsSoundOn)
        {
            if (!_soundVideoTrackFound)
            {
                // audioInfo is assigned only in InitializeSound, so with sound on that call must
                // come first or this dereference throws.
                switch (audioInfo.Codec)
                {
                    case AudioCodecSelector.OmnyAudioCodec.G711U:

                        _formatReaders.Video._reader = new MuLawFormatReader(audioInfo.SampleRate);

                        break;
                    case AudioCodecSelector.OmnyAudioCodec.G711A:

                        _formatReaders.Video._reader = new ALawFormatReader(audioInfo.SampleRate);

                        break;

                    case AudioCodecSelector.OmnyAudioCodec.IMA:
                        
                        _formatReaders.Video._reader = new ImaAdpcmFormatReader(audioInfo.SampleRate, GBitOrder.LowFisrt, 16, 1);

                        break;
                }

                _soundVideoTrackFound = true;
            }
        }
        
        base.ProcessFrame(b, ifrm, dts);
    }
}
