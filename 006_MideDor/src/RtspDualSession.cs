using System;
using System.Collections.Generic;

using System.Net.Sockets;
using System.IO;

using MideDor.DevCon.Caldabex.Basic.RTP.Core;

/// <summary>
/// RTSP-сессия с передачей параметров видеопотока при запуске приема
/// </summary>
public class RtspDualSession : RtspTunnelClient2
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
    public RtspDualSession(string id, string name, RtspStreamType streamType,
        string host, int port, string type, bool isActive, bool workInCallBackMode,
        bool reservedFlagB, bool isReady, bool reservedFlagD, bool configPresent, bool baseOption)
        : base(id, name, streamType, host, port, type, isActive, baseOption)
    {
        // The parser is created before any handshake reply is checked; every Validate override
        // below writes into it, and StartReceiving later reads the channels and payload types it
        // collected.
        SessionInfo = new RtspTransportParser();
        SessionInfo.ReservedFlagA = true;
        SessionInfo.ReservedTextB = id;
        SessionInfo.ReservedTextC = name;
        SessionInfo.ReservedFlagC = workInCallBackMode;
        SessionInfo.ConfigPresent = configPresent;
        SessionInfo.ReadyFlag = isReady;
        SessionInfo.RequestedStreamType = streamType;
        SessionInfo.ReservedFlagB = reservedFlagB;
        // The stream state starts from the default RtcpFlags value, so a new session carries no
        // state from an earlier one.
        SessionInfo.StreamState = default(RtcpFlags);
        SessionInfo.ReservedFlagD = reservedFlagD;
        // The content base is built from the host, port and the base client's Path, so Path must
        // already be set when this constructor body runs.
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
        // The OPTIONS reply gets only the base check; this override adds nothing and returns its
        // result unchanged.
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

        // The DESCRIBE reply must pass the base check first; only then is its media description
        // parsed, and a parse failure rejects the reply.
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

        // The video SETUP reply fills the session headers only after the base check accepts it.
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

        // The audio SETUP reply is parsed for interleaved channels, which the second listener
        // reads later.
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

        // The metadata SETUP reply is parsed for channel numbers, which the third listener reads
        // later.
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
        // Every negotiated type that includes video gets one listener on the first channel pair;
        // AudioOnly skips this block.
        if (SessionInfo.NegotiatedStreamType == RtspStreamType.VideoAndAudio ||
            SessionInfo.NegotiatedStreamType == RtspStreamType.VideoOnly ||
            SessionInfo.NegotiatedStreamType == RtspStreamType.VideoaAndAudioAndMetadata ||
            SessionInfo.NegotiatedStreamType == RtspStreamType.VideoAndMetadata
            )
        {

            // Convert.ToByte throws if the channel text is null, not a number or above 255, so a
            // missing or bad channel stops reception before anything starts.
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
            // The SPS and then the PPS are passed to the video callback, marked true, before any
            // frame arrives, so the decoder is set up before the first picture; keep this order.
            frameVideoMethod((SessionInfo as RtspTransportParser).SpsBytes, true);
            frameVideoMethod((SessionInfo as RtspTransportParser).PpsBytes, true);
        }

        // Audio is received only for VideoAndAudio, AudioOnly and the type with all three streams.
        if (SessionInfo.NegotiatedStreamType == RtspStreamType.VideoAndAudio ||
            SessionInfo.NegotiatedStreamType == RtspStreamType.AudioOnly ||
            SessionInfo.NegotiatedStreamType == RtspStreamType.VideoaAndAudioAndMetadata
            )
        {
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


        // Metadata is received only for the two negotiated types that name metadata.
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

        // If the negotiated type matched none of the blocks, no listener exists and reception
        // fails with an exception instead of starting idle.
        if (rtpListeners.Count > 0)
        {
            // One handler reads the tunnel's GET stream, takes the POST stream as well, and routes
            // packets to the listeners by channel.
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
