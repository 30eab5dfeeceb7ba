using System;
using System.Collections.Generic;

using System.Net.Sockets;
using System.IO;

using MideDor.DevCon.Caldabex.Basic.RTP.Core;
 
/// <summary>
/// RTSP-сессия с передачей дополнительных данных кодека при запуске приема
/// </summary>
public class RtspMetadataSession : RtspTunnelClient2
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
    public RtspMetadataSession(string id, string name, RtspStreamType streamType,
        string host, int port, string type, bool isActive, bool workInCallBackMode,
        bool reservedFlagB, bool isReady, bool reservedFlagD, bool configPresent, bool baseOption)
        : base(id, name, streamType, host, port, type, isActive, baseOption)
    {
        // This session uses RtspSessionParser5; StartReceiving casts SessionInfo back to that type
        // to read its extra codec data, so the two must change together.
        SessionInfo = new RtspSessionParser5();
        SessionInfo.ReservedFlagA = true;
        SessionInfo.ReservedTextB = id;
        SessionInfo.ReservedTextC = name;
        SessionInfo.ReservedFlagC = workInCallBackMode;
        SessionInfo.ConfigPresent = configPresent;
        SessionInfo.ReadyFlag = isReady;
        SessionInfo.RequestedStreamType = streamType;
        SessionInfo.ReservedFlagB = reservedFlagB;
        // The stream state starts from the default RtcpFlags value.
        SessionInfo.StreamState = default(RtcpFlags);
        SessionInfo.ReservedFlagD = reservedFlagD;
        // The content base depends on the base client's Path being set before this runs.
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
        // The OPTIONS reply is checked only by the base class.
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

        // The DESCRIBE reply's media description is parsed only after the base check passes.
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

        // Session headers are read from the video SETUP reply.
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

        // The audio SETUP reply gives the channels for the second listener.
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

        // The metadata SETUP reply gives the channels for the third listener.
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
        if (SessionInfo.NegotiatedStreamType == RtspStreamType.VideoAndAudio ||
            SessionInfo.NegotiatedStreamType == RtspStreamType.VideoOnly ||
            SessionInfo.NegotiatedStreamType == RtspStreamType.VideoaAndAudioAndMetadata ||
            SessionInfo.NegotiatedStreamType == RtspStreamType.VideoAndMetadata
            )
        {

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
            // The codec data goes to the video callback, marked true, before frames, but only when
            // it is present and longer than 4 bytes; a null or shorter array is skipped.
            if ((SessionInfo as RtspSessionParser5).AudioCodecInfo != null &&
                (SessionInfo as RtspSessionParser5).AudioCodecInfo.Length > 4)
            {
                frameVideoMethod((SessionInfo as RtspSessionParser5).AudioCodecInfo, true);
            }
        }

        if (SessionInfo.NegotiatedStreamType == RtspStreamType.VideoAndAudio ||
            SessionInfo.NegotiatedStreamType == RtspStreamType.AudioOnly ||
            SessionInfo.NegotiatedStreamType == RtspStreamType.VideoaAndAudioAndMetadata
            )
        {
            // Convert.ToByte throws if the audio channel text is missing or above 255.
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


        if (SessionInfo.NegotiatedStreamType == RtspStreamType.VideoAndMetadata ||
            SessionInfo.NegotiatedStreamType == RtspStreamType.VideoaAndAudioAndMetadata)
        {
            // The metadata listener uses the third channel pair from the metadata SETUP reply.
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
        
        // If no listener was created, reception fails with an exception instead of starting with
        // nothing to receive.
        if (rtpListeners.Count > 0)
        {
            // The handler reads the GET stream and dispatches each packet by channel to the
            // matching listener.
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
