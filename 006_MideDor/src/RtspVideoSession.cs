using System;
using System.Collections.Generic;

using System.Net.Sockets;
using System.IO;

using MideDor.DevCon.Caldabex.Basic.RTP.Core;
 
/// <summary>
/// RTSP-сессия видеопотока
/// </summary>
public class RtspVideoSession : RtspTunnelClient2
{
    /// <summary>
    /// Конструктор
    /// </summary>
    /// <param name="id">Внутренний ID устройства</param>
    /// <param name="name">Имя устройства</param>
    /// <param name="streamType">Тип потока данных</param>
    /// <param name="host">IP-адрес</param>
    /// <param name="port">Порт</param>
    /// <param name="type">Тип устройства</param>
    /// <param name="isActive">Запущен ли прием данных с устройства</param>
    /// <param name="workInCallBackMode">Признак работы в режиме обработки по таймеру или по событию</param>
    /// <param name="reservedFlagB">Дополнительный признак сессии</param>
    /// <param name="isReady">Признак готовности</param>
    /// <param name="reservedFlagD">Дополнительный признак сессии</param>
    /// <param name="configPresent">Признак наличия конфигурации</param>
    /// <param name="baseOption">Параметр базового клиента</param>
    public RtspVideoSession(string id, string name, RtspStreamType streamType,
        string host, int port, string type, bool isActive, bool workInCallBackMode,
        bool reservedFlagB, bool isReady, bool reservedFlagD, bool configPresent, bool baseOption)
        : base(id, name, streamType, host, port, type, isActive, baseOption)
    {
        // This session uses RtspTrackParser; StartReceiving here reads only the shared parser
        // members, not parser-specific data.
        SessionInfo = new RtspTrackParser();
        SessionInfo.ReservedFlagA = true;
        SessionInfo.ReservedTextB = id;
        SessionInfo.ReservedTextC = name;
        SessionInfo.ReservedFlagC = workInCallBackMode;
        SessionInfo.ReadyFlag = isReady;
        SessionInfo.ConfigPresent = configPresent;
        SessionInfo.RequestedStreamType = streamType;
        SessionInfo.ReservedFlagB = reservedFlagB;
        // The stream state starts from the default RtcpFlags value for each new session.
        SessionInfo.StreamState = default(RtcpFlags);
        SessionInfo.ReservedFlagD = reservedFlagD;
        // The content base uses the base client's Path, so Path must be set before this runs.
        SessionInfo.ContentBase =
             string.Format("rtsp://{0}:{1}{2}", host, port, Path);
    }

    /// <summary>
    /// Проверка ответа на запрос OPTIONS
    /// </summary>
    /// <param name="response">Ответ устройства</param>
    /// <returns>Признак корректности ответа</returns>
    protected override bool ValidateOptionsResponse(string response)
    {
        // The OPTIONS reply gets only the base check and adds no further rule.
        if (!base.ValidateOptionsResponse(response))
        {
            return false;
        }

        return true;
    }

    /// <summary>
    /// Проверка ответа на запрос DESCRIBE
    /// </summary>
    /// <param name="response">Ответ устройства</param>
    /// <returns>Признак корректности ответа</returns>
    protected override bool ValidateDescribeResponse(string response)
    {
        if (!base.ValidateDescribeResponse(response))
        {
            return false;
        }

        // The media description is parsed only after the base check accepts the DESCRIBE reply; a
        // parse failure rejects it.
        return SessionInfo.ParseMediaDescription(response, true);
    }

    /// <summary>
    /// Проверка ответа на запрос SETUP для видео
    /// </summary>
    /// <param name="response">Ответ устройства</param>
    /// <returns>Признак корректности ответа</returns>
    protected override bool ValidateSetupVideoResponse(string response)
    {
        if (!base.ValidateSetupVideoResponse(response))
        {
            return false;
        }

        // The session headers come from the video SETUP reply once the base check passes.
        return SessionInfo.ParseSessionHeaders(response, true);
    }

    /// <summary>
    /// Проверка ответа на запрос SETUP для аудио
    /// </summary>
    /// <param name="response">Ответ устройства</param>
    /// <returns>Признак корректности ответа</returns>
    protected override bool ValidateSetupAudioResponse(string response)
    {
        if (!base.ValidateSetupAudioResponse(response))
        {
            return false;
        }

        // The audio SETUP reply supplies the interleaved channels for the second listener.
        return SessionInfo.ParseInterleavedChannels(response, true);
    }

    /// <summary>
    /// Проверка ответа на запрос SETUP для метаданных
    /// </summary>
    /// <param name="response">Ответ устройства</param>
    /// <returns>Признак корректности ответа</returns>
    protected override bool ValidateSetupMetadataResponse(string response)
    {
        if (!base.ValidateSetupMetadataResponse(response))
        {
            return false;
        }

        // The metadata SETUP reply supplies the channels for the third listener.
        return SessionInfo.ParseClientPortChannels(response, true);
    }

    /// <summary>
    /// Процедура запуска приема данных
    /// </summary>
    /// <param name="frameVideoMethod">Процедура обработки кадра видео</param>
    /// <param name="frameAudioMethod">Процедура обработки аудио</param>
    /// <param name="frameMetadataMethod">Процедура обработки метаданных</param>
    /// <param name="frameBinaryMethod">Процедура обработки служебных данных</param>
    public override void StartReceiving(
           Action<byte[], bool> frameVideoMethod,
           Action<byte[], bool> frameAudioMethod,
           Action<byte[], bool> frameMetadataMethod,
           Action<byte[]> frameBinaryMethod
        )
    {
        List<OutgoingRtpPacket> rtpListeners = new List<OutgoingRtpPacket>();
        // Video gets a listener for all four negotiated types that include video.
        if (SessionInfo.NegotiatedStreamType == RtspStreamType.VideoAndAudio ||
            SessionInfo.NegotiatedStreamType == RtspStreamType.VideoOnly ||
            SessionInfo.NegotiatedStreamType == RtspStreamType.VideoaAndAudioAndMetadata ||
            SessionInfo.NegotiatedStreamType == RtspStreamType.VideoAndMetadata
            )
        {
            // Unlike the other session types, no decoder setup data is sent to the video callback
            // before frames; the listener is only registered.
            OutgoingRtpPacket rtpListener1 = new OutgoingRtpPacket(
                Convert.ToByte(SessionInfo.RtpChannelText),
                Convert.ToByte(SessionInfo.RtcpChannelText),
                SessionInfo.VideoPayloadType,
                FrameStartCodes.GetFrameStartBytes(Gardalor.Config.VideoStreamFormats.H264),
                false,
                frameVideoMethod,
                frameBinaryMethod
                );
            rtpListeners.Add(rtpListener1);
        }

        if (SessionInfo.NegotiatedStreamType == RtspStreamType.VideoAndAudio ||
            SessionInfo.NegotiatedStreamType == RtspStreamType.AudioOnly ||
            SessionInfo.NegotiatedStreamType == RtspStreamType.VideoaAndAudioAndMetadata
            )
        {
            // Convert.ToByte throws on a missing, non-numeric or out-of-range channel, which stops
            // reception before the handler starts.
            OutgoingRtpPacket rtpListener2 = new OutgoingRtpPacket(
                Convert.ToByte(SessionInfo.SecondRtpChannelText),
                Convert.ToByte(SessionInfo.SecondRtcpChannelText),
                SessionInfo.AudioPayloadType,
                null,
                false,
                frameAudioMethod,
                frameBinaryMethod
                );
            rtpListeners.Add(rtpListener2);
        }

        // Metadata is received only when the negotiated type names it.
        if (SessionInfo.NegotiatedStreamType == RtspStreamType.VideoAndMetadata ||
            SessionInfo.NegotiatedStreamType == RtspStreamType.VideoaAndAudioAndMetadata)
        {
            OutgoingRtpPacket rtpListener3 = new OutgoingRtpPacket(
                Convert.ToByte(SessionInfo.ThirdRtpChannelText),
                Convert.ToByte(SessionInfo.ThirdRtcpChannelText),
                SessionInfo.MetadataPayloadType,
                null,
                false,
                frameMetadataMethod,
                frameBinaryMethod
                );
            rtpListeners.Add(rtpListener3);
        }
        
        // An empty listener list means the negotiated type matched nothing, and an exception is
        // thrown.
        if (rtpListeners.Count > 0)
        {
            // The handler takes both tunnel streams and the parser, and routes incoming packets to
            // the listeners by channel.
            InterleavedStreamHandler handler = new InterleavedStreamHandler(
                GetSocket.GetStream(),
                PostSocket.GetStream(),
                rtpListeners,
                SessionInfo
                );
            handler.StartReceiving();
        }
        else
        {
            throw new ApplicationException("Не удалось запустить прием данных по RTSP");
        }

    }
}
