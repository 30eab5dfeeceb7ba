/*
 * Opens a stream over one TCP connection and parses the camera's reply for payload types,
 * interleaved channel numbers and the audio codec. It then reads interleaved packets and routes
 * them to video, audio and motion-metadata handlers. OpenStream must succeed first, because it
 * fills Stream and Session, which PlaybackLoop and the callbacks read. PlaybackLoop builds one
 * receiver per track in the chosen stream type and gives them to an InterleavedReader, whose
 * callbacks feed the frame assembler, the audio frame path or the motion parser. ClearSources
 * closes the connection.
 */
using Gardalor.Frames;
using Gardalor.Frames.Sound;
using Gardalor.RealTimeFrameProviding;
using Basic.Utils.Network;
using MideDor.DevCon.EasyN.Basic.RTP.Core;
using MideDor.DevCon.Caldabex.Basic.RTP.Core;
using System;
using System.Collections.Generic;
using System.Net.Sockets;
using System.Text;
using System.Threading;

public abstract class RtspStreamBase3 : H264FrameProviderBase2
{
    protected TcpClient _tcpClient;
    protected NetworkStream Stream;
    protected RegionUpdateParser MetadataChannel;
    protected RtspClientBase6 Session;

    /// <summary>
    /// Returns false without writing for a null stream or an empty message; the text is sent as
    /// ASCII, and any write exception is logged and turned into false.
    /// </summary>
    public static bool SendRequest(NetworkStream inputStream, string message)
    {
        try
        {
            if (inputStream == null || string.IsNullOrEmpty(message))
                return false;
            byte[] requestBytes = Encoding.ASCII.GetBytes(message);
            inputStream.Write(requestBytes, 0, requestBytes.Length);
            return true;
        }
        catch (Exception ex)
        {
            Logger.LogError2(ex, "Ошибка при посылки данных камере.");
            return false;
        }
    }

    /// <summary>
    /// Reads one byte per Read call into a buffer that doubles whenever the next byte would not
    /// fit, then returns everything read as ASCII, or null on a null stream or an exception.
    /// Reading stops when Read returns 0, when the stream is still empty after one wait of
    /// dataTimeout, or when the trigger is found again after triggerHitNumber earlier hits.
    /// </summary>
    public static string ReadResponse(NetworkStream inputStream, byte[] trigger, int dataTimeout, int triggerHitNumber)
    {
        try
        {
            if (inputStream == null)
                return null;
            int counter = 0;
            int nextTriggerSearch = 0;
            byte[] readBuff = new byte[102400];
            int incomingStreamReadLength = 1;
            int lastTriggerHit = -1;
            int totalBytesReaded = 0;
            int bytesReaded = 0;
            while ((bytesReaded = inputStream.Read(readBuff, totalBytesReaded, incomingStreamReadLength)) > 0)
            {
                totalBytesReaded += bytesReaded;

                while (totalBytesReaded + incomingStreamReadLength > readBuff.Length)
                    Array.Resize(ref readBuff, readBuff.Length * 2);

                lastTriggerHit = ByteSearch.IndexOf2(readBuff, trigger, nextTriggerSearch, totalBytesReaded);

                // With triggerHitNumber 1, the first hit only moves nextTriggerSearch past the
                // trigger and sets counter to 1, and the loop ends at the next hit found beyond
                // that point.
                if (lastTriggerHit > 0 && counter == triggerHitNumber)
                {
                    break;
                }

                if (lastTriggerHit > 0)
                {
                    nextTriggerSearch = lastTriggerHit + trigger.Length;
                    ++counter;
                }

                if (inputStream.DataAvailable == false)
                {
                    ThreadHelper.Wait(dataTimeout);
                    if (inputStream.DataAvailable == false)
                        break;
                }
            }

            return Encoding.ASCII.GetString(readBuff, 0, totalBytesReaded);
        }
        catch (Exception ex)
        {
            Logger.LogError2(ex, "Ошибка при чтении данных с камеры по протоколу RTSP при установлении соединения.");
            return null;
        }
    }

    protected ByteChunkBuffer2 StartGate = new ByteChunkBuffer2();

    protected string HttpVersionPrefix = "HTTP/1.";

    public RtspStreamBase3(ConnectionParameters conParams, SubStreamParameters subParams) : base(conParams, subParams)
    {
    }

    protected override bool OpenStream(CancellationToken token)
    {
        base.OpenStream(token);
        // The request line is GET, then ContentBase, then HttpVersionPrefix followed by 1, which
        // gives HTTP/1.1. The Authorization line is added when either login or password is
        // non-empty, and it carries the login and the password as given, separated by a space.
        string setupRequest = string.Format(
            "GET {0} {1}1\r\n" +
            "User-Agent: {2}\r\n" +
            "Connection: Keep-Alive\r\n" +
            "Cache-Control: no-cache\r\n" +
            (string.IsNullOrEmpty(conParams.Login) && string.IsNullOrEmpty(conParams.Password) ? "" : "Authorization: {3} {4}\r\n") +
            "Content-Length: 57\r\n" +
            "\r\n" +
            "Cseq: 1\r\n" +
            "Transport: RTP/AVP/TCP;unicast;interleaved=0-1\r\n",
            ContentBase, this.HttpVersionPrefix, ClientInfo.UserAgent, conParams.Login, conParams.Password);

        // host and port come from the derived OpenStream, which sets them before calling this one.
        _tcpClient = SocketFactory.CreateClient(base.IsNarrow, conParams.IsIpv6Enabled);
        _tcpClient.Connect(host, port);
        Stream = _tcpClient.GetStream();
        string response = string.Empty;

        if (SendRequest(Stream, setupRequest) == false)
        {
            Logger.Log("Неудача при посылке сообщения камере по протоколу.");
            return false;
        }

        // With hit number 1, reading goes on past the first match of the four-byte sequence, so
        // the fields looked up below may lie after it.
        response = ReadResponse(Stream, new byte[] { 0xD, 0xA, 0xD, 0xA }, 200, 1);

        if (response == null)
        {
            Logger.Log("Неудача при приеме ответа с камеры.");
            return false;
        }

        // Any code other than 200 ends the open with false, and the TCP connection is left for
        // ClearSources to close.
        string responceCode = ResponseParser.GetFieldValue(response, this.HttpVersionPrefix, new char[] { ' ' }, new char[] { ' ' });

        if (responceCode != "200")
        {
            Logger.Log("При попытке установить соединение пришёл ответ с кодом: " + responceCode);
            return false;
        }

        Session = new SdpTrackParser3();
        // Payload types and channel numbers come from the reply body; int.Parse throws if the
        // m=video line, or with sound on the m=audio line, is missing.
        Session.DefaultPayloadType = int.Parse(ResponseParser.GetFieldValue(response, "m=video", new char[] { ' ' }, new char[] { ' ' }));
        if (conParams.IsSoundOn)
            Session.AlternatePayloadType = int.Parse(ResponseParser.GetFieldValue(response, "m=audio", new char[] { ' ' }, new char[] { ' ' }));
        // Url and Path take the video channel numbers as text, from between = and - and from
        // between - and ; in a hisiinterleaved entry. PlaybackLoop passes them to Convert.ToByte,
        // which throws unless they are numbers from 0 to 255.
        Session.Url = ResponseParser.GetFieldValue(response, "hisiinterleaved", new char[] { '=' }, new char[] { '-' });
        Session.Path = ResponseParser.GetFieldValue(response, "hisiinterleaved", new char[] { '-' }, new char[] { ';' });

        if (conParams.IsSoundOn)
        {
            Session.PrimaryStreamType = RtspStreamType.VideoAndAudio;
            Session.SecondaryStreamType = RtspStreamType.VideoAndAudio;
            // Description holds the text after a space that follows "audio", up to a slash, and
            // the audio callback looks in it for PCMA or G726.
            Session.Description = ResponseParser.GetFieldValue(response, "audio", new char[] { ' ' }, new char[] { '/' });
        }
        else
        {
            Session.PrimaryStreamType = RtspStreamType.VideoOnly;
            Session.SecondaryStreamType = RtspStreamType.VideoOnly;
        }

        // Motion metadata is added on top of the chosen video or video-and-audio type, and
        // MetadataChannel, which the metadata callback uses, is created only here.
        if (this.conParams.IsCamMDEnabled)
        {
            this.MetadataChannel = new RegionUpdateParser(this.OnMotionDetected, OnNoMotionDetected);
            if (Session.PrimaryStreamType == RtspStreamType.VideoAndAudio)
            {
                Session.PrimaryStreamType = RtspStreamType.VideoaAndAudioAndMetadata;
                Session.SecondaryStreamType = RtspStreamType.VideoaAndAudioAndMetadata;
            }
            else
            {
                Session.PrimaryStreamType = RtspStreamType.VideoAndMetadata;
                Session.SecondaryStreamType = RtspStreamType.VideoAndMetadata;
            }
        }

        StartGate.Reset();

        return true;
    }

    protected override void ClearSources()
    {
        // Short timeouts are set before Close, and the field is nulled so that a second call does
        // nothing.
        if (_tcpClient != null)
        {
            _tcpClient.SendTimeout = 1;
            _tcpClient.ReceiveTimeout = 1;
            _tcpClient.Close();
            _tcpClient = null;
        }
    }

    protected override void PlaybackLoop(CancellationToken token)
    {
        List<SendRequest> recievingObjects = new List<SendRequest>();

        // Video gets a receiver for every type that includes video, audio for the types with
        // audio, and metadata for the two metadata types.
        if (Session.SecondaryStreamType == RtspStreamType.VideoAndAudio || Session.SecondaryStreamType == RtspStreamType.VideoOnly || Session.SecondaryStreamType == RtspStreamType.VideoaAndAudioAndMetadata || Session.SecondaryStreamType == RtspStreamType.VideoAndMetadata)
        {
            SendRequest videoRtspObject = new SendRequest(Convert.ToByte(Session.Url), Convert.ToByte(Session.Path), Session.DefaultPayloadType, null, false, OnReadFromStreamVideoCallback);
            recievingObjects.Add(videoRtspObject);
        }

        if (Session.SecondaryStreamType == RtspStreamType.VideoAndAudio || Session.SecondaryStreamType == RtspStreamType.AudioOnly || Session.SecondaryStreamType == RtspStreamType.VideoaAndAudioAndMetadata)
        {
            SendRequest audioRtspObject = new SendRequest(Convert.ToByte(Session.Transport), Convert.ToByte(Session.ContentBase), Session.AlternatePayloadType, null, false, OnReadFromStreamAudioCallback);
            recievingObjects.Add(audioRtspObject);
        }

        if (Session.SecondaryStreamType == RtspStreamType.VideoAndMetadata || Session.SecondaryStreamType == RtspStreamType.VideoaAndAudioAndMetadata)
        {
            SendRequest metadataRtspObject = new SendRequest(Convert.ToByte(Session.Codec), Convert.ToByte(Session.Sdp), Session.MetadataPayloadType, null, false, OnReadFromStreamMetadataCallback);
            recievingObjects.Add(metadataRtspObject);
        }

        // An empty list only comes from a stream type outside all three checks, and it throws
        // instead of starting a reader.
        if (recievingObjects.Count > 0)
        {
            InterleavedReader rtspClient = new InterleavedReader(Stream, recievingObjects, this.Session);
            rtspClient.ReadTimer(token);
        }
        else
            throw new ApplicationException("Не удалось запустить прием данных по RTSP");
    }

    private void OnReadFromStreamVideoCallback(byte[] data, bool isKeyFrame)
    {
        if (data == null || data.Length == 0)
            return;
        // A key frame first flushes whatever the assembler holds, so the key frame's data starts a
        // new frame.
        if (isKeyFrame)
            frameAssembler.FlushFrame(StreamId, ref startTicks);
        frameAssembler.ProcessNalUnit(data, 0, data.Length, false, StreamId, ref startTicks);
    }

    private void OnReadFromStreamAudioCallback(byte[] data, bool isKeyFrame)
    {
        if (data == null || data.Length == 0)
            return;

        // For PCMA the first four bytes of each packet are dropped and the rest is wrapped as an
        // A-law frame. A packet shorter than four bytes makes the array allocation throw, and one
        // of exactly four bytes gives an empty frame.
        if (this.Session.Description.Contains("PCMA"))
        {
            byte[] tmpAudioData = new byte[data.Length - 4];
            Array.Copy(data, 4, tmpAudioData, 0, tmpAudioData.Length);
            RawG711AFrame g711Frame = new RawG711AFrame(ReferencedBytesFactory.CreateReferencedBytesFrom(tmpAudioData));
            FrameProviderBase3.PublishRawFrame(g711Frame);
            base.PushFrame(g711Frame);
        }
        else if (this.Session.Description.Contains("G726"))
        {
            // G726 data is wrapped whole, with 8000 and right-to-left bit order passed to the
            // frame.
            RawG726Frame g726Frame = new RawG726Frame(ReferencedBytesFactory.CreateReferencedBytesFrom(data), 8000, GBitOrder.RightToLeft);
            FrameProviderBase3.PublishRawFrame(g726Frame);
            base.PushFrame(g726Frame);
        }
        else
            throw new Exception("Неизвестный тип аудиокодека: " + this.Session.Description);
    }

    private void OnReadFromStreamMetadataCallback(byte[] data, bool isKeyFrame)
    {
        if (data == null || data.Length == 0)
            return;
        // MetadataChannel exists only when camera motion detection was on at open time, which is
        // also the only way a metadata receiver gets added.
        MetadataChannel.Receive(data);
    }
}
