/*
 * Maps frame type and encoding pairs to empty raw frame wrappers, wraps decoded images and bitmap
 * buffers into frame objects, and hands out sound converters, sound decoders and frame
 * distributors. The constructor stores the decoder factory and channel config reader, then builds
 * one DistributorFactory over a DecodingSystemFactory. Both distributor methods share that
 * DistributorFactory, while the sound and synchronous decoding objects are built fresh on every
 * call from the two stored dependencies. The bitmap methods all build a BmpFrame first and then
 * pass it through scaleRawFrame before wrapping it, so every returned view carries initialized
 * decoded data and current UTC timestamps.
 */
using System;
using Gardalor;
using Gardalor.Config;
using Gardalor.Frames;
using Gardalor.Frames.Sound;
using Gardalor.Frames.Video;
using Gardalor.Archiving;
using Gardalor.RealTimeFrameProviding;

using Gardalor.Sound;
using System.Drawing;
using Gardalor.IpDevices;

internal class FrameServiceFactory : IService, FrameDecodingService, IChannelBindingSource
{
    /// <summary>
    /// Kept for the sound and synchronous decoding objects, which are created on demand rather than
    /// shared.
    /// </summary>
    private readonly IDecoderFactory _decodersFactory;
    private readonly IChannelsConfigReader _channelsConfigReader;
    /// <summary>
    /// Built once in the constructor and reused by both CreateCpuAsyncDistributor and
    /// CreateCpuSyncDistributor.
    /// </summary>
    private readonly DistributorFactory _rawFramesDistributor;

    public FrameServiceFactory(IDecoderFactory decodersFactory, IChannelsConfigReader channelsConfigReader)
    {
        _decodersFactory = decodersFactory;
        _channelsConfigReader = channelsConfigReader;
        DecodingSystemFactory config = new DecodingSystemFactory(decodersFactory, channelsConfigReader);
        _rawFramesDistributor = new DistributorFactory(config);
    }

    /// <summary>
    /// Picks the raw frame class by the outer switch on the frame type and the inner switch on the
    /// format. The wrapper then gets the undecoded bytes. For example, Video with H264_P_FRAME
    /// yields a wrapper around RawH264PFrame whose UndecodedRefData references undecData.
    /// </summary>
    public RawFrameWrapper CreateRawFrame(FrameTypes ft, FrameEncodingFormats ef, ReusableArray<byte> undecData)
    {
        RawFrameWrapper fw;
        switch (ft)
        {
            case FrameTypes.Video:
                switch (ef)
                {
                    // Each case label pair is two spellings of one format and maps to the same raw
                    // frame class, so either enum value coming from a stream or an archive gives
                    // an identical frame.
                    case FrameEncodingFormats.Mjpeg: case FrameEncodingFormats.MJPEG: fw = RawFrameWrapper.CreateFromRawFrame(new RawMJPEGFrame()); break;
                    case FrameEncodingFormats.Mpeg4I: case FrameEncodingFormats.MPEG4_I_FRAME: fw = RawFrameWrapper.CreateFromRawFrame(new RawMPEG4IFrame()); break;
                    case FrameEncodingFormats.Mpeg4P: case FrameEncodingFormats.MPEG4_P_FRAME: fw = RawFrameWrapper.CreateFromRawFrame(new RawMPEG4PFrame()); break;
                    case FrameEncodingFormats.H264I: case FrameEncodingFormats.H264_I_FRAME: fw = RawFrameWrapper.CreateFromRawFrame(new RawH264IFrame()); break;
                    case FrameEncodingFormats.H264P: case FrameEncodingFormats.H264_P_FRAME: fw = RawFrameWrapper.CreateFromRawFrame(new RawH264PFrame()); break;
                    case FrameEncodingFormats.H264B: case FrameEncodingFormats.H264_B_FRAME: fw = RawFrameWrapper.CreateFromRawFrame(new RawH264BFrame()); break;
                    case FrameEncodingFormats.HevcI: case FrameEncodingFormats.HEVC_I_FRAME: fw = RawFrameWrapper.CreateFromRawFrame(new RawHevcIFrame()); break;
                    case FrameEncodingFormats.HevcP: case FrameEncodingFormats.HEVC_P_FRAME: fw = RawFrameWrapper.CreateFromRawFrame(new RawHevcPFrame()); break;
                    case FrameEncodingFormats.HevcB: case FrameEncodingFormats.HEVC_B_FRAME: fw = RawFrameWrapper.CreateFromRawFrame(new RawHevcBFrame()); break;
                    case FrameEncodingFormats.MxPegI: case FrameEncodingFormats.MX_PEG_I_FRAME: fw = RawFrameWrapper.CreateFromRawFrame(new RawMxPegIFrame()); break;
                    case FrameEncodingFormats.MxPegP: case FrameEncodingFormats.MX_PEG_P_FRAME: fw = RawFrameWrapper.CreateFromRawFrame(new RawMxPegPFrame()); break;
                    // An unknown video format throws before any bytes are attached, so the caller
                    // never receives a half-built wrapper.
                    default: throw new ArchiveException(string.Format("Cannot create frame: Unexpected video FrameEncodingFormat - {0}", ef));
                }
                break;
            case FrameTypes.Audio:
                switch (ef)
                {
                    case FrameEncodingFormats.Pcm: case FrameEncodingFormats.PCM: fw = RawFrameWrapper.CreateFromRawFrame(new RawPCMFrame()); break;
                    case FrameEncodingFormats.MpegAudio: case FrameEncodingFormats.MPEG_AUDIO: fw = RawFrameWrapper.CreateFromRawFrame(new RawMPEGAudioFrame()); break;
                    case FrameEncodingFormats.ImaAdpcm: case FrameEncodingFormats.IMA: fw = RawFrameWrapper.CreateFromRawFrame(new RawIMAFrame()); break;
                    case FrameEncodingFormats.MsAdpcm: case FrameEncodingFormats.MS_ADPCM: fw = RawFrameWrapper.CreateFromRawFrame(new RawMSADPCMFrame()); break;
                    case FrameEncodingFormats.G711A: case FrameEncodingFormats.G711_A: fw = RawFrameWrapper.CreateFromRawFrame(new RawG711AFrame()); break;
                    case FrameEncodingFormats.G711U: case FrameEncodingFormats.G711_U: fw = RawFrameWrapper.CreateFromRawFrame(new RawG711UFrame()); break;
                    case FrameEncodingFormats.G7221: case FrameEncodingFormats.G722_1: fw = RawFrameWrapper.CreateFromRawFrame(new RawG7221Frame()); break;
                    // G726 has only one enum spelling, unlike its neighbours.
                    case FrameEncodingFormats.G726: fw = RawFrameWrapper.CreateFromRawFrame(new RawG726Frame()); break;
                    case FrameEncodingFormats.G729A: case FrameEncodingFormats.G729_A: fw = RawFrameWrapper.CreateFromRawFrame(new RawG729AFrame()); break;
                    case FrameEncodingFormats.GsmAmr: case FrameEncodingFormats.AMR_NB: fw = RawFrameWrapper.CreateFromRawFrame(new RawGSMAMRFrame()); break;
                    case FrameEncodingFormats.Aac: case FrameEncodingFormats.AAC: fw = RawFrameWrapper.CreateFromRawFrame(new RawAACFrame()); break;
                    case FrameEncodingFormats.RtpAac: case FrameEncodingFormats.RTP_AAC: fw = RawFrameWrapper.CreateFromRawFrame(new RawRTPAACFrame()); break;
                    default: throw new ArchiveException(string.Format("Cannot create frame: Unexpected audio FrameEncodingFormat - {0}", ef));
                }
                break;
            default:
                // Any frame type other than Video or Audio is rejected the same way, even if its
                // format value is valid.
                throw new ArchiveException(string.Format("Cannot create frame: Unexpected FrameType - {0}", ft));
        }
        // Runs only after a case above has assigned fw, because every default branch throws.
        fw.UndecodedRefData = new ByteArrayReference(undecData);
        return fw;
    }

    public ISoundEncoderFabric CreateSoundEncoderFabric()
    {
        return new SoundEncoderFactory();
    }

    public ISoundConverter CreateSoundConverter()
    {
        // Each call returns a new SoundConverter that holds two decoding clusters of its own. The
        // factory keeps no reference to it, so disposing it is the caller's job.
        return new SoundConverter(_decodersFactory, _channelsConfigReader);
    }

    /// <summary>
    /// A decoder of single frames on the caller's thread over the service's decoders (the gateway's picture encoders).
    /// </summary>
    public SyncDecodingCluster CreateSyncDecodingCluster(bool forceUseAltVideoDecoder)
    {
        // The flag is passed straight through to the cluster and picks the alternative video
        // decoder when true.
        return new SyncDecodingCluster(_decodersFactory, _channelsConfigReader, forceUseAltVideoDecoder);
    }

    /// <summary>
    /// The header takes its timestamp and received time from the source frame, its width, height
    /// and stride from the image, and its pixel format from outPixelFormat. The frame must
    /// implement both IVideoFrameInfo and IDecodedFrame, or the casts throw InvalidCastException.
    /// </summary>
    public IDecodedFrameResult CreateDecodedImage(IReferencedImage image, IDecodedFrameResult frame, McPixelFormats outPixelFormat)
    {
        // The lease is disposed when the method returns, after ReferencedFrame2 has been
        // constructed with it.
        using (var mcImage = new ImageMessageLease(image))
            return new ReferencedFrame2(
                new VideoFrameHeader((IVideoFrameInfo)frame, ((IVideoFrameInfo)frame).TimeStamp, ((IDecodedFrame)frame).ReceivedTime, image.Size.Width, image.Size.Height, outPixelFormat, image.Stride),
                mcImage);
    }

    /// <summary>
    /// Same BmpFrame construction as CreateByteSegment; only the wrapper type of the result
    /// differs.
    /// </summary>
    public BufferKey CreateByteSource(byte[] buffer, int width, int height)
    {
        var rawFrame = new BmpFrame(ByteArrayFactory.Create(buffer), width, height);
        scaleRawFrame(rawFrame);
        return new SharedFrameView(rawFrame);
    }

    public IByteSegmentSource CreateByteSegment(byte[] buffer, int width, int height)
    {
        var rawFrame = new BmpFrame(ByteArrayFactory.Create(buffer), width, height);
        scaleRawFrame(rawFrame);
        return new ReferencedVideoFrame(rawFrame);
    }

    public BufferKey CropBytes(BufferKey image, System.Windows.Int32Rect rect)
    {
        // Builds the frame from the rect region of the existing image at its native size. The
        // overload below scales the region to a given size instead.
        var rawFrame = BmpFrame.CreateFromFrameRegion(image, rect);
        scaleRawFrame(rawFrame);
        return new SharedFrameView(rawFrame);
    }

    public BufferKey CropBytes(BufferKey image, System.Windows.Int32Rect rect, System.Drawing.Size size)
    {
        var rawFrame = BmpFrame.CreateFromFrameRegionScaled(image, rect, size);
        scaleRawFrame(rawFrame);
        return new SharedFrameView(rawFrame);
    }

    /// <summary>
    /// Returns the same SyncDecodingCluster type as CreateSyncDecodingCluster, exposed through its
    /// IAudioDecoder interface, with option standing in for forceUseAltVideoDecoder.
    /// </summary>
    public IAudioDecoder CreateSoundDecoder(bool option = false)
    {
        return new SyncDecodingCluster(_decodersFactory, _channelsConfigReader, option);
    }

    public DecodedAsyncDistributor CreateCpuAsyncDistributor(IRawFramesProvider rawFramesProvider, ChannelStreamTypes channelStreamType, IFrameSubscriber subscriber)
    {
        // Rotation is fixed at Rotate0CW here, so callers of these two methods cannot request a
        // rotated stream.
        return _rawFramesDistributor.CreateAsyncDistributor(rawFramesProvider, channelStreamType, RotationModes.Rotate0CW, subscriber);
    }

    public FrameDecoder CreateCpuSyncDistributor(IRawFramesProvider rawFramesProvider, ChannelStreamTypes channelStreamType, IFrameSubscriber subscriber)
    {
        return _rawFramesDistributor.CreateSyncDistributor(rawFramesProvider, channelStreamType, RotationModes.Rotate0CW, subscriber);
    }

    /// <summary>
    /// Must run before a BmpFrame is wrapped. UtcNow is read twice, so TimeStamp and ReceivedTime
    /// can differ by a few ticks.
    /// </summary>
    private void scaleRawFrame(BmpFrame rawFrame)
    {
        rawFrame.InitializeDecodedData();
        rawFrame.TimeStamp = DateTime.UtcNow;
        rawFrame.ReceivedTime = DateTime.UtcNow;
    }
}
