/*
 * Camera provider that pulls H.264 video and optional audio over RTSP, trying RTP over HTTP first
 * and falling back to RTP over TCP on port 554. Connect builds the client, StartReceiving hands it
 * the two callbacks, and Disconnect releases it, so Connect must succeed before StartReceiving.
 * Video buffers are cut at H.264 start codes and fed to the inherited assembler. Audio buffers are
 * wrapped in a frame type chosen from the codec name stored in the track's extra info.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Gardalor.Common;
using Gardalor.Frames.Sound;
using Gardalor.Frames.Video;
using MideDor.DevCon.Trendnet.Basic.RTP.Core;
using Gardalor.Config;
using Basic.Utils.Network;
using Basic.Deprecated;

public abstract class RtpFallbackProvider : H264StreamProviderBase2
{
    /// <summary>
    /// Set by Connect and used by StartReceiving and OnAudioData; Disconnect sets it to null
    /// whether or not disconnecting succeeds.
    /// </summary>
    protected RtspClient4 Client; //Поток, управляющий потоками данных.

    /// <summary>
    /// Built with the u-law frame granularity and shared by both G.711 branches of OnAudioData.
    /// </summary>
    protected G711Decoder AudioDecoder = 
        new G711Decoder(Gardalor.Frames.Sound.RawG711UFrame.Granularity()); //Обработчик звука

    public RtpFallbackProvider(Gardalor.RealTimeFrameProviding.ConnectionParameters conParams, Gardalor.RealTimeFrameProviding.SubStreamParameters subParams) :
        base(conParams, subParams) 
    { }

    protected override bool Connect()
    {
        base.Connect();

        bool isConnected = false;

        try
        {
            // The HTTP port comes from the address and defaults to 80 when it has none; a
            // non-numeric port throws here, which leads straight to the TCP fallback.
            Port = int.Parse(NetworkAddressHelper.GetStrNetAddressComponent(conParams.Address, AddressPart.TCPPort, "80")); //HTTP порт

            if (conParams.IsSoundOn)
                Client = new RtspHttpClient(conParams.Login, conParams.Password,
                    MideDor.DevCon.Trendnet.Basic.RTP.Core.RtspStreamType.VideoAndAudio, Host, Port,
                    Path, conParams.IsNarrow, conParams.IsIpv6Enabled);
            else
                Client = new RtspHttpClient(conParams.Login, conParams.Password,
                    MideDor.DevCon.Trendnet.Basic.RTP.Core.RtspStreamType.VideoOnly, Host, Port,
                    Path, conParams.IsNarrow, conParams.IsIpv6Enabled);

            // Only a true result skips the fallback; a false result or any exception above leads
            // to the TCP attempt.
            isConnected = Client.Connect();
        }
        catch (Exception exc)
        {
            Logger.WriteException(exc, "Ошибка при подключении к камере по RTP over HTTP, сейчас будет выполнена попыка подключения по RTP over TCP.");
        }

        //Если произошел облом в подключении - пробуем подключиться по RTP over TCP.
        if (!isConnected)
        {
            // The HTTP client is dropped first; an error while disconnecting it is only logged, so
            // the fallback still runs.
            try
            {
                //Отключаемся.
                if (Client != null)
                {
                    Client.Disconnect();
                    Client = null;
                }
            }
            catch (Exception exc)
            {
                Logger.WriteMessage(exc.Message);
            }

            // Port is overwritten, so after a fallback it holds 554 rather than the HTTP port.
            Port = 554; //RTSP порт
            if (conParams.IsSoundOn)
                Client = new RtspTcpClient5(conParams.Login, conParams.Password,
                    MideDor.DevCon.Trendnet.Basic.RTP.Core.RtspStreamType.VideoAndAudio, Host, Port,
                    Path, conParams.IsNarrow, conParams.IsIpv6Enabled);
            else
                Client = new RtspTcpClient5(conParams.Login, conParams.Password,
                    MideDor.DevCon.Trendnet.Basic.RTP.Core.RtspStreamType.VideoOnly, Host, Port,
                    Path, conParams.IsNarrow, conParams.IsIpv6Enabled);

            // This attempt is outside any try, so its exceptions reach the caller of Connect.
            isConnected = Client.Connect();
        }

        return isConnected;
    }

    protected override void Disconnect()
    {
        try
        {
            if (Client != null)
            {
                Client.Disconnect();
                Client = null;
            }
        }
        catch (Exception)
        {
            // The reference is cleared even when disconnecting fails, and the exception is then
            // rethrown.
            Client = null;
            throw;
        }
    }

    protected override void StartReceiving()
    {
        Client.StartReceiving(OnVideoData, OnAudioData);
    }


    /// <summary>
    /// Splits the buffer at H.264 start codes and pushes each piece to the assembler; null or empty
    /// buffers are ignored.
    /// </summary>
    private void OnVideoData(byte[] data, bool isWatched)
    {
        if (data == null || data.Length == 0) return;

        List<byte[]> videoFrames = NalUnitSplitter6.Split(data, FrameStartCodes.GetFrameStartBytes(VideoStreamFormats.H264));
        if (videoFrames.Count <= 0) return;

        // Every piece but the last is pushed with isWatched false, so the caller's flag reaches
        // the assembler once per buffer; with three pieces, only the third carries it. FrameIndex
        // goes by ref so the assembler can advance it.
        for (int i = 0; i < videoFrames.Count - 1; i++)
        {
            dispatcher.PushData(videoFrames[i], 0, videoFrames[i].Length, false, StreamId, ref FrameIndex);
        }
        dispatcher.PushData(videoFrames[videoFrames.Count - 1], 0, videoFrames[videoFrames.Count - 1].Length, isWatched, StreamId, ref FrameIndex);
    }

    //Получение аудио кадра.
    private void OnAudioData(byte[] data, bool isWatched)
    {
        if (data == null || data.Length == 0) return;
        
        // ExtraInfo starts with a 4-byte length in BitConverter's machine byte order, then that
        // many UTF-8 bytes of codec name, then ASCII codec parameters; with length 4 and name
        // G726, the parameters start at byte 8.
        int extInfoLen = BitConverter.ToInt32(Client.AudioTrack.ExtraInfo, 0);
        string strCompCode = Encoding.UTF8.GetString(Client.AudioTrack.ExtraInfo, 4, extInfoLen).Trim();

        RawSoundFrame newFrame = null;

        // Codec names are compared case-insensitively with the enum names.
        if (string.Compare(strCompCode, EncodingFormats.RTPAAC.ToString(), true) == 0)
        {
            string strExtInfo = Encoding.ASCII.GetString(Client.AudioTrack.ExtraInfo, 4 + extInfoLen, Client.AudioTrack.ExtraInfo.Length - 4 - extInfoLen);

            // Parameters are key=value pairs separated by ';'. config is read as hex, so config=10
            // gives 16; a missing or non-numeric required key throws, while a missing bitrate
            // leaves 0.
            int config = int.Parse(ConfigParser.ExtractValue(strExtInfo, "config", new char[] { '=' }, new char[] { ';' }), System.Globalization.NumberStyles.AllowHexSpecifier);
            int sizeLength = int.Parse(ConfigParser.ExtractValue(strExtInfo, "SizeLength", new char[] { '=' }, new char[] { ';' }));
            int indexLength = int.Parse(ConfigParser.ExtractValue(strExtInfo, "IndexLength", new char[] { '=' }, new char[] { ';' }));
            int indexDeltaLength = int.Parse(ConfigParser.ExtractValue(strExtInfo, "IndexDeltaLength", new char[] { '=' }, new char[] { ';' }));
            int bitRate = 0; int.TryParse(ConfigParser.ExtractValue(strExtInfo, "bitrate", new char[] { '=' }, new char[] { ';' }), out bitRate);

            newFrame = new RawRTPAACFrame(ReferencedBytes.CreateReferencedBytesFrom(data), config, indexDeltaLength, indexLength, sizeLength, bitRate);
        }
        else if (string.Compare(strCompCode, EncodingFormats.G711U.ToString(), true) == 0)
        {
            // A null decoder result drops the packet without emitting a frame.
            byte[] pcm16Data = AudioDecoder.Decode(data);
            if (pcm16Data == null) return;
            newFrame = new RawG711UFrame(ReferencedBytes.CreateReferencedBytesFrom(pcm16Data));
        }
        else if (string.Compare(strCompCode, EncodingFormats.G711A.ToString(), true) == 0)
        {
            byte[] pcm16Data = AudioDecoder.Decode(data);
            if (pcm16Data == null) return;
            newFrame = new RawG711AFrame(ReferencedBytes.CreateReferencedBytesFrom(pcm16Data));
        }
        else if (string.Compare(strCompCode, EncodingFormats.G726.ToString(), true) == 0)
        {
            // For G.726 the whole parameter text is a rate in kbit/s, scaled to bit/s, so "32"
            // becomes 32000.
            string strExtInfo = Encoding.ASCII.GetString(Client.AudioTrack.ExtraInfo, 4 + extInfoLen, Client.AudioTrack.ExtraInfo.Length - 4 - extInfoLen);
            //Bitrate
            newFrame = new RawG726Frame(ReferencedBytes.CreateReferencedBytesFrom(data), int.Parse(strExtInfo) * 1000, GBitOrder.RFC3551);

        }
        else if (string.Compare(strCompCode, EncodingFormats.GSMAMR.ToString(), true) == 0)
        {
            newFrame = new RawGSMAMRFrame(ReferencedBytes.CreateReferencedBytesFrom(data));
        }

        // Reached by every branch that does not return; if no codec name matched, newFrame is
        // still null here.
        FrameProviderBase2.PrepareFrame(newFrame);
        base.SoundFrameReceived(newFrame);
    }

    protected override string GetExtraHeaders()
    {
        return null;
    }

    public static void SetCameraSettings(Gardalor.RealTimeFrameProviding.ConnectionParameters conParams, Gardalor.RealTimeFrameProviding.SubStreamParameters subParams) 
    {
    }
}
