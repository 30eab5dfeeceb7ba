/*
 * Extends the HTTP-tunnel RTSP session with an RtspMediaTrackParser that is set up in the
 * constructor and then given each DESCRIBE and SETUP reply, but only after the base class has
 * confirmed a 200 status. What the parser has collected decides which PendingFrame2 filters
 * StartStreaming builds: one for video, one for audio, or both. Those filters go, with the stream
 * of the GET connection, to an InterleavedPacketReader4, which is given the caller's cancellation
 * token. StartStreaming therefore depends on the handshake having run first, so that
 * ReceiveConnection is open and the parser has been filled.
 */
using System;
using System.Collections.Generic;
using MideDor.DevCon.Trendnet.Basic.RTP.Core;
using System.Threading;

/// <summary>
/// <para>Реализует г.п.ф. сетевых видеокамер по протоколу RTSP через HTTP-туннель.
/// Потокопригодный класс.</para>
/// </summary>
public class HttpTunnelRtspClient2 : HttpTunnelRtspClientBase
{

    /// <inheritdoc/>
    /// <param name="name"><inheritdoc/></param>
    /// <param name="url"><inheritdoc/></param>
    /// <param name="type"><inheritdoc/></param>
    /// <param name="ip"><inheritdoc/></param>
    /// <param name="port"><inheritdoc/></param>
    /// <param name="absUri"><inheritdoc/></param>
    /// <param name="startTimeStamps"> <inheritdoc cref="RtspSessionBase"/> </param>
    /// <param name="transportMask"> <inheritdoc cref="RtspSessionBase"/> </param>
    public HttpTunnelRtspClient2(string name, string url, RtspStreamType type, string ip, int port, string absUri,
bool startTimeStamps, bool transportMask) :
        base(name, url, type, ip, port, absUri, startTimeStamps, transportMask)
    {
        StreamConfigValue = new RtspMediaTrackParser();
        StreamConfigValue.PrimaryStreamType = type;
        StreamConfigValue.Encoding = String.Format("rtsp://{0}:{1}{2}", ip, port, absUri);
    }

    /// <inheritdoc/>
    protected override bool ParseDescribeResponse(string answerdescribe)
    {
        if (!base.ParseDescribeResponse(answerdescribe))
            return false;
        // The base status check runs first, so only replies with status 200 reach the parser.
        return StreamConfigValue.ExecuteCommand(answerdescribe, true);
    }

    /// <inheritdoc/>
    protected override bool ParseSetupVideoResponse(string answersetupAudio)
    {
        if (!base.ParseSetupVideoResponse(answersetupAudio))
            return false;
        // The same pattern applies here: a reply that fails the base status check returns false
        // without touching the parser.
        return StreamConfigValue.ExpectResponse(answersetupAudio, true);
    }

    /// <inheritdoc/>
    protected override bool ParseSetupAudioResponse(string answerSetupVideo)
    {
        if (!base.ParseSetupAudioResponse(answerSetupVideo))
            return false;
        return StreamConfigValue.ReadResponse(answerSetupVideo, true);
    }

    ///Инициализирует фильтр получения видеопакетов с камеры.
    /// <param name="handlerVideo">обработчик видеопакетов</param>
    /// <param name="handlerAudio">обработчик аудиопакетов</param>
    /// <param name="token">маркер отмены</param>
    public override void StartStreaming(Action<byte[], bool> handlerVideo, Action<byte[], bool> handlerAudio, CancellationToken token)
    {
        // Holds zero, one or two filters, depending on the stream type the parser reported.
        List<PendingFrame2> filters = new List<PendingFrame2>();
        //формируем список фильтров  
        if (StreamConfigValue.SecondaryStreamType == RtspStreamType.VideoAndAudio || StreamConfigValue.SecondaryStreamType == RtspStreamType.VideoOnly || StreamConfigValue.SecondaryStreamType == RtspStreamType.Unknown)
        {
            // A video filter is built for VideoAndAudio, VideoOnly and also Unknown, so a stream
            // whose type was not recognised is still read as video. Convert.ToByte throws if the
            // value cannot be turned into a byte.
            PendingFrame2 vf = new PendingFrame2(
                Convert.ToByte(StreamConfigValue.Host),
                Convert.ToByte(StreamConfigValue.UserName),
                StreamConfigValue.PayloadTypeVideo,
                null, false, handlerVideo);
            filters.Add(vf);
        }
        if (StreamConfigValue.SecondaryStreamType == RtspStreamType.VideoAndAudio || StreamConfigValue.SecondaryStreamType == RtspStreamType.AudioOnly)
        {
            // An audio filter is built only for VideoAndAudio or AudioOnly, so an Unknown type
            // never gets one.
            PendingFrame2 af = new PendingFrame2(
                Convert.ToByte(StreamConfigValue.Realm),
                Convert.ToByte(StreamConfigValue.AuthToken),
                StreamConfigValue.PayloadTypeAudio,
                null, false, handlerAudio);
            filters.Add(af);
        }

        if(filters.Count >0)
        {
            // The media arrives on the GET connection, so IsTransportReady must have succeeded
            // first. After Disconnect, ReceiveConnection is null and this line throws.
            InterleavedPacketReader4 rp = new InterleavedPacketReader4(ReceiveConnection.GetStream(), filters);
            rp.ReadInterleavedPackets(token);
        }
        else
        {
            // This is reached only when the secondary stream type matches none of the cases above,
            // so there would be nothing to receive.
            throw new ApplicationException("Не удалось запустить прием данных по RTSP");
        }
    }
}
