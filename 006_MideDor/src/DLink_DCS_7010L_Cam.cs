/*
 * Opens a camera stream and feeds its video, audio and motion metadata to the base class handlers.
 * OpenStream builds the video codec, optionally reads the camera's video size and audio bitrate
 * over CGI, then creates and starts a VcmTunnelClient. PlaybackLoop creates the video decoder and
 * audio dispatcher and gives the tunnel client four callbacks, one for each message kind.
 * OpenStream must therefore run before PlaybackLoop, and ClearSources stops the tunnel client and
 * drops it.
 */
using System;
using System.Text.RegularExpressions;
using System.Threading;

using Gardalor;
using Gardalor.Config;
using Gardalor.Frames.Sound;
using Gardalor.RealTimeFrameProviding;
using Basic.Exceptions;

using VcmStreamType = MideDor.DevCon.DLink.Models.DLink_3420_66xxCam.Video.VcmStreamType;
using VcmType = MideDor.DevCon.DLink.Models.DLink_3420_66xxCam.Video.VcmType;

public class DLinkVideoStream : CameraStreamBase
{
    private VideoCodec2                videoCodec;
    private VideoStreamDecoder              client;
    private AudioFrameDispatcher              sdBinMsgRcv;
    private VcmTunnelClient               binMsgRcv;
    /// <summary>
    /// Stays null when motion detection is off or the video size query returns nothing, and the
    /// metadata handler checks for that.
    /// </summary>
    private MotionRegionMapper            mdState;

    private int   audioSapmplingRate;

    /// <summary>
    /// One client serves both CGI queries in OpenStream.
    /// </summary>
    private readonly CgiWebClient    response                = new CgiWebClient(false);

    public DLinkVideoStream(ConnectionParameters conParams, SubStreamParameters subParams) : base(conParams, subParams)
    {
    }

    protected override bool OpenStream(CancellationToken cancelTkn)
    {
        SetServerAndPort(80);

        bool useNauLogic = GetBoolParameter("usenalunitvalidation", false);

        // Whether NAL units are validated comes from the "usenalunitvalidation" parameter and
        // defaults to false.
        videoCodec = VideoCodec2.CreateVideoCodec(subParams.StreamFormat, useNauLogic, false);

        #region MD SETTINGS
        if (conParams.IsCamMDEnabled)
        {
            var sizeWebReq    = WebRequestFactory.CreateGetRequest(new RequestSettings(conParams, "/cgi-bin/admin/getparam.cgi?video.size"));
            var respStr       = response.GetResponseString(sizeWebReq, null, null, null);

            if(!string.IsNullOrEmpty(respStr))
            {
                int mdRoiWidth, mdRoiHeight;
                // Each test searches the whole response for a digit, so order decides ties. A
                // response containing both "1" and "3" gets 176x144.
                if(respStr.Contains("1"))//176x144
                {
                    mdRoiWidth  = 176;
                    mdRoiHeight = 144;
                }
                else if(respStr.Contains("3"))//352x288
                {
                    mdRoiWidth  = 352;
                    mdRoiHeight = 288;
                }
                else if(respStr.Contains("5"))//704x576
                {
                    mdRoiWidth  = 704; 
                    mdRoiHeight = 576;
                }
                else
                {
                    // An unrecognised size aborts OpenStream, while an empty response only logs
                    // and leaves mdState null.
                    throw new ParsingException("Не удалось разобрать разрешение кадра");
                }

                mdState = new MotionRegionMapper(onMDBeginning, onMDEnding, mdRoiWidth, mdRoiHeight);
            }
            else
            {
                ErrorLogger.LogError("Не удалось получить разрешение", "{37B39A2D-93D6-4E21-9AC1-FE7F6257D961}");
            }
        }
        #endregion
        
        #region SOUND SETTINGS
        if(conParams.IsSoundOn)
        {
            var sizeWebReq = WebRequestFactory.CreateGetRequest(new RequestSettings(conParams, "/cgi-bin/admin/getparam.cgi?audio.bitrate"));
            var respStr    = response.GetResponseString(sizeWebReq, null, null, null);
            // When the response is not empty, the regex takes the first digit run that has
            // "bitrate" somewhere before it. For example, "audio_bitrate=64000" gives 64000, and
            // that value is later passed to the G.722 codec.
            if(string.IsNullOrEmpty(respStr))
                audioSapmplingRate = 32000; //32000 - default
            else
                audioSapmplingRate = Basic.ConvertHelper.StringToInt(Regex.Match(respStr, @"(?<=bitrate.*)(\d+)").Value, 0);
        }
        #endregion

        #region binMessagesReciever SETTINGS
        // The stream type is AudioVideo only when sound is on. The codec name is the lowercased
        // enum name, either "jpeg" or "mp4v".
        binMsgRcv = new VcmTunnelClient(credentials, ipAddress, port, conParams.IsNarrow, conParams.IsSoundOn ? VcmStreamType.AudioVideo : VcmStreamType.Video, subParams.StreamFormat == VideoStreamFormats.JPEG ? VcmType.JPEG.ToString().ToLower() : VcmType.MP4V.ToString().ToLower(), conParams.IsIpv6Enabled);
        #endregion
        // OpenStream succeeds exactly when the tunnel client starts.
        return binMsgRcv.Start();
    }

    protected override void ClearSources()
    {
        if(binMsgRcv != null)
        {
            binMsgRcv.Stop();
            // Clearing the field makes repeated calls do nothing, and OpenStream has to create a
            // new client.
            binMsgRcv = null;
        }
    }

    protected override void PlaybackLoop(CancellationToken cancelTkn)
    {
        // Frame sources are created here, after OpenStream, because binMsgRcv must already
        // be started before its message callbacks are attached.
        client = new VideoStreamDecoder(memoryManager);
        client.ImageRecognitionFrameCaptured += base.OnPrimVideoFrame;
        sdBinMsgRcv  = new AudioFrameDispatcher(memoryManager);
        sdBinMsgRcv.RawSoundFrameCaptured += base.OnPrimSoundFrame;
        // Routes each received message kind to one of the four handlers below.
        binMsgRcv.OnMessageBufferRecieved(onVideoFrameRecieved, onAudioFrameRecieved, onMetaDataRecieved, onUnknownMessageRecieved, cancelTkn);
    }

    private void onVideoFrameRecieved(byte[] videoFrameBuffer, string msgType)
    {
        // Every video buffer is decoded with the codec chosen in OpenStream, and the message type
        // is not used.
        client.BroadcastRawFrame(videoFrameBuffer, true, videoCodec);
    }

    private void onAudioFrameRecieved(byte[] audioFrameBuffer, string msgType)
    {
        // The message type picks the codec, and "722" is tested first. The sampling rate comes
        // from OpenStream.
        if(msgType.Contains("722"))
        {
            sdBinMsgRcv.RecieveASoundFrameBytesArr(audioFrameBuffer, new G722AudioCodec(audioSapmplingRate, 16000));
        }
        else if(msgType.Contains("729"))
        {
            int chunkSize          = RawG729AFrame.Granularity();
            // Each chunk in the buffer is preceded by one byte that is dropped. If Granularity
            // returned 10, a 35-byte buffer gives 3 chunks, copied from offsets 1, 12 and 23 into
            // 30 bytes, and the 2 trailing bytes are ignored.
            int chunkCount         = audioFrameBuffer.Length / (chunkSize + 1);

            //1.Copy the framechunk bytes altogether into bytesToSend array without the unnecessary bytes                                              
            int startIndxFrameBuffer = 1;

            // The pooled bytes are released when the using block ends, right after dispatch.
            using(IReferencedBytes refBytes = memoryManager.CreateReferencedBytes(chunkCount * chunkSize))
            {
                // Writes start at Offset because the referenced region begins there inside Buffer.
                int bytesToSendIndx = refBytes.Offset;
                while(chunkCount > 0)
                {
                    Buffer.BlockCopy(audioFrameBuffer,// source 
                                     startIndxFrameBuffer,// 0th byte was skipped
                                     refBytes.Buffer, bytesToSendIndx, chunkSize);

                    startIndxFrameBuffer += (chunkSize + 1);
                    bytesToSendIndx      += chunkSize;

                    chunkCount--;
                }
                sdBinMsgRcv.RecieveASoundFrameBytesArr(refBytes.Buffer, refBytes.Offset, refBytes.Length, new G729ACodec());
            }
        }
        else
        {
            // Any other audio tag stops processing with an exception.
            throw new UnsupportedException("Неизвестный аудиокодек: " + msgType);
        }
    }

    private void onMetaDataRecieved(MotionBlock[] xmlMetaData)
    {
        // Metadata is ignored when motion detection is off or the size query left mdState null.
        if(!conParams.IsCamMDEnabled || mdState == null)
            return;

        mdState.UpdateRegions(xmlMetaData);
    }

    /// <summary>
    /// Unknown messages are discarded.
    /// </summary>
    private void onUnknownMessageRecieved(byte[] unknownMessageBuffer) { }
}

/// <summary>
/// Pairs a handler shaped like the video and audio callbacks with a tag string.
/// </summary>
public class TaggedCallback
{
    public Action<byte[], string> Handler;
    public string Tag;

    public TaggedCallback(Action<byte[], string> handler, string tag)
    {
        this.Handler = handler;
        this.Tag = tag;
    }
}
