/*
 * Base for HTTP camera streams: a derived class such as the MJPEG stream sets videoStream in
 * OpenStream, PlaybackLoop hands ReadFrames the video and sound callbacks, and ClearSources
 * disconnects the client. Video data becomes MJPEG frames and sound data becomes codec-specific
 * frames, each published and then pushed.
 */
using System;
using System.Threading;

using Gardalor.Frames;
using Gardalor.Debugging;
using Gardalor.Config;
using Gardalor.Frames.Video;


public abstract class HttpAsyncWorker: FrameProviderBase3
{
	protected CameraStreamClient2 videoStream;
	protected byte channelNumber;
	
	public HttpAsyncWorker(Gardalor.RealTimeFrameProviding.ConnectionParameters conParams, Gardalor.RealTimeFrameProviding.SubStreamParameters subParams)
		: base(conParams, subParams)
	{
	}
    protected override void ClearSources()
    {
        // The field is cleared whether Disconnect succeeds or throws, so a later call never
        // disconnects the same client twice; the exception is still rethrown.
        try
        {
            if (videoStream != null)
            {
                videoStream.Disconnect();
                videoStream = null;
            }
        }
        catch (Exception)
        {
            videoStream = null;
            throw;
        }
    }

    protected override void PlaybackLoop(CancellationToken token)
    {
        // Requires videoStream to have been set by OpenStream; a null field throws here.
        videoStream.ReadFrames(AddVideoFrame, AddSoundFrame);
    }

    void AddVideoFrame(byte[] data, Guid guid, ref long frameId)
    {
        if (data == null || data.Length < 2)
        {
            return;
        }

        // Data that does not start with the bytes FF D8 is dropped without notice; data shorter
        // than two bytes was already dropped above.
        if (data[0] == 0xff && data[1] == 0xd8)
        {   // Стандартный заголовок для MJPEG
            RawMJPEGFrame frMJPEG = new RawMJPEGFrame();
            PublishRawFrame(frMJPEG);
            frMJPEG.UndecodedRefData = ReferencedBytesFactory.CreateReferencedBytesFrom(data);
            PushFrame(frMJPEG);
        }
    }
	void AddSoundFrame(byte[] data, ExtraInfoBase packetInfo, Guid guid, ref long frameId)
	{
        if (data == null || !conParams.IsSoundOn)
		{ 
			return; 
		}
		// The cast through object throws if packetInfo is some other type.
		PacketHeader6 audInfo = (PacketHeader6)(object)packetInfo;
		Gardalor.Frames.Sound.RawSoundFrame audioFrame = null;
		
		if(audInfo.CodecId == 1)
		{
			audioFrame = new Gardalor.Frames.Sound.RawG726Frame(ReferencedBytesFactory.CreateReferencedBytesFrom(data), audInfo.SampleRate, Gardalor.Frames.Sound.GBitOrder.Lsb );
		}
		else if(audInfo.CodecId == 3)
		{
			audioFrame = new Gardalor.Frames.Sound.RawG711AFrame(ReferencedBytesFactory.CreateReferencedBytesFrom(data));
		}
		else if(audInfo.CodecId == 7)
		{
			audioFrame = new Gardalor.Frames.Sound.RawG711UFrame(ReferencedBytesFactory.CreateReferencedBytesFrom(data));
		}
		else if(audInfo.CodecId == 6)
		{
			// Codec 6 yields a PCM frame carrying the received bytes.
			audioFrame = new Gardalor.Frames.Sound.RawPCMFrame();
			audioFrame.UndecodedRefData = ReferencedBytesFactory.CreateReferencedBytesFrom(data);
		}
		else
		{
			// Any other codec id throws, so no frame is published for it.
			throw new Exception("Данный тип кодека не поддерживается: " + audInfo.CodecId.ToString());
		}
		PublishRawFrame(audioFrame);
		
		PushSoundFrame(audioFrame);
	}
}
