/*
 * Reads a stream of typed chunks and routes each by its content type: image chunks to a video
 * frame assembler and audio chunks to a sound receiver. HttpFrameStreamBase owns the read loop.
 * ProcessStream creates both consumers over the shared ReferencedBytes buffer, wires their events
 * to the provider's frame handlers and reads from DataStream until IsStopping is set.
 * MjpegHttpStream supplies the URL: its constructor resolves host, port and path and adds a query
 * with the audio flag and frame rate. Its static SetCameraSettings sends a resolution change to
 * the camera apart from any stream.
 */
using System;
using System.Net;
using Basic.Data;
using Basic.Device.CameraService;
using Gardalor;
using Gardalor.RealTimeFrameProviding;
using Gardalor.Frames.Sound;
using System.Collections.Specialized;
using Basic.Utils.Network;

/// <summary>
/// Реализация получения видеопотока наблюдательной камеры MideDor по протоколу MJPEG. Использует поток RealTime для получения видеопотока.
/// </summary>
public abstract class HttpFrameStreamBase : BaseFrameProvider
{

    /// <summary>
    /// One codec context, passed with every video chunk this provider submits.
    /// </summary>
    private readonly IFrameContext _border = new PlainVideoCodec();

    /// <summary>
    /// Both fields are set only in ProcessStream, so RetransmitVideo and ProcessSoundChunk may run
    /// only from its loop.
    /// </summary>
    private FrameAssembler3 _rdp;
    private SoundReceiver _rds;

    public HttpFrameStreamBase(ConnectionParameters conParams, SubStreamParameters subParams)
        : base(conParams, subParams)
    {
    }

    protected override void ProcessStream()
    {
        // Handlers are attached before the first chunk is read, so no parsed frame is missed.
        this._rdp = new FrameAssembler3(this.ReferencedBytes);
        this._rdp.FrameReceived += this.OnVideoFrameParsed;

        this._rds = new SoundReceiver(this.ReferencedBytes);
        this._rds.SoundFrameReceived += this.OnSoundFrameReceived;

        MediaChunkReader rec1 = new MediaChunkReader(this.DataStream);

        // The stop flag is checked once per chunk, between receives.
        while (!this.IsStopping)
        {
            ByteDataChunk tmp1 = rec1.ReceiveDataChunk();
            // The content type is read after each receive and is tested for image types first; a
            // chunk that is neither image nor audio is dropped without notice.
            if (rec1.GetContentType().Contains("jpeg") || rec1.GetContentType().Contains("image"))
            {
                RetransmitVideo(tmp1);
            }
            else if (rec1.GetContentType().Contains("audio"))
                this.ProcessSoundChunk(tmp1, rec1);
        }
    }

    private void RetransmitVideo(ByteDataChunk b)
    {
        this._rdp.Submit(b, true, this._border);
    }

    private void ProcessSoundChunk(ByteDataChunk b, MediaChunkReader httpReceiverJpg)
    {
        // PCMU chunks use the default sound format; adpcm chunks take their bit rate from the
        // content type.
        if (httpReceiverJpg.GetContentType().Contains("PCMU"))
        {
            //На данном этапе сформировавшийся звуковой фрейм G711 -> Азарус.
            this._rds.ReceiveFrame(b, new BasicSoundFormat());
        }
        else if (httpReceiverJpg.GetContentType().Contains("adpcm"))
        {
            // The value is the text after "audio" between '/' and 'k'; if it is "32", the format
            // gets 32000, little-endian order and 8000. int.Parse throws on non-numeric text.
            string tmpParseString = ConfigParser.ExtractValue(httpReceiverJpg.GetContentType(), "audio", new char[] { '/' }, new char[] { 'k' });
            this._rds.ReceiveFrame(b, new TimedAudioFormat(int.Parse(tmpParseString) * 1000, GBitOrder.LittleEndian, 8000));
        }
        else
            throw new SubStreamException("Неизвестный аудиокодек " + httpReceiverJpg.GetContentType());
    }

}

/// <summary>
/// Менеджер RealTime потока камеры MideDor по протоколу MJPEG.
/// </summary>
public class MjpegHttpStream : HttpFrameStreamBase
{

    /// <summary>
    /// Unlike the H.264 stream, the audio flag goes into the same collection as speed, so both
    /// parameters come out of one query string.
    /// </summary>
    private string BuildQuery()
    {
        NameValueCollection querayParams = new NameValueCollection();
        if(this.conParams.IsSoundOn)
            querayParams.Add("audioin", "on");

        if (!this.subParams.IsUsingCamFrameRateSetting)
            querayParams.Add("speed",this.subParams.LiveFrameRate.ToString());

        string query_ = QueryStringBuilder.ToQueryString(querayParams);
        if (string.IsNullOrEmpty(query_))
            query_ = "";

        return query_;
    }

    public MjpegHttpStream(ConnectionParameters conParams, SubStreamParameters subParams)
        : base(conParams, subParams)
    {
        // Same address split as the other streams: the whole address as host if no IP part is
        // found, port 80 by default.
        this.Host = NetworkAddressHelper.TakeAdress(conParams.Address, AddressPart.IpOnly, conParams.Address);
        this.Port = int.Parse(NetworkAddressHelper.TakeAdress(conParams.Address, AddressPart.PortOnly, "80"));

        if (subParams.StreamType == StreamTypes.Video)
            this.Path = this.GetStreamPath();
        else if (subParams.StreamType == StreamTypes.Frame)
            this.Path = this.GetSnapshotPath();

        // The query is appended right after the path; for a Frame stream the path is "/image2".
        this.ContentBase = string.Format("http://{0}:{1}{2}{3}", this.Host, this.Port, this.Path, this.BuildQuery());
    }

    protected override string GetStreamPath()
    {
        return "/mjpeg";
    }

    protected override string GetSnapshotPath()
    {
        return "/image2";
    }

    public static void SetCameraSettings(ConnectionParameters conParams, SubStreamParameters subParams)
    {
        NetworkCredential netcr = new NetworkCredential(conParams.Login, conParams.Password);

        string host = NetworkAddressHelper.TakeAdress(conParams.Address, AddressPart.IpOnly, conParams.Address);
        int port = int.Parse(NetworkAddressHelper.TakeAdress(conParams.Address, AddressPart.PortOnly, "80"));
        string stringResponse;

        // Only the width part before the first 'x' is sent; a resolution text without 'x' makes
        // Substring throw.
        if (!subParams.IsUsingCamResolutionSetting)
        {
            string parameter = ResolutionFormatter.ConvertToStringText(subParams.VideoResolution);
            parameter = parameter.Substring(0, parameter.IndexOf("x"));
            stringResponse = HttpHelper3.MakeCameraCgiRequest(netcr, string.Format("http://{0}/command/camera.cgi?imagesize={1},1", conParams.Address, parameter));
            Logger.StatusMessage("Смена разрешения." + Environment.NewLine + "Запрос: " + string.Format("http://{0}/command/camera.cgi?imagesize={1},1", conParams.Address, parameter) + Environment.NewLine + "Ответ: " + stringResponse);
        }
    }

}
