/*
 * Receives an MJPEG camera over RTSP. OpenStream resets the base stream state, builds an
 * RtspSessionSecondary from the connection settings (with audio only when sound is on) and starts
 * the session. PlaybackLoop must run after it, because it uses that Client to stream. Video bytes
 * go straight into MjpegSink. Audio is turned into a sound frame chosen by the format name stored
 * in the connection's AudioConfigBytes, then published and pushed as a secondary frame.
 * ClearSources stops the session and drops the client.
 */
using System;
using Gardalor.Frames.Sound;
using Gardalor.Frames.Video;
using Gardalor.RealTimeFrameProviding;
using Basic.Deprecated;
using Basic.Utils.Network;
using System.Threading;
using MideDor.DevCon.Compro.Basic.RTP.Core;
using MideDor.DevCon.Caldabex.Basic.RTP.Core;

/// <summary>
/// Представляет собой поточную камеру по протоколу RTP.
/// 
/// Класс абстрактный. 
/// Конечные протоколы, поддерживающие потоковую передачу по RTP, должны наследоваться от этого класса.
/// </summary>
public abstract class RtspStreamProviderBase : MjpegFrameProvider5
{
    protected bool UseTcp;
    protected RtspClientBase2 Client;
    protected bool KeepAliveEnabled = true;
    protected bool SendKeepAlive = true;
    protected bool UseSessionTimeout = true;
    protected G711Decoder AudioTranscoder = new G711Decoder(RawG711UFrame.Granularity());

    public RtspStreamProviderBase(ConnectionParameters conParams, SubStreamParameters subParams) : base(conParams, subParams)
    {
    }

    protected override bool OpenStream(CancellationToken token)
    {
        RtspStreamType RtspType = RtspStreamType.None;

        //Смотрим включен ли звук на данной камере, параметр берётся с окна настроек.
        if (conParams.IsSoundOn)
        {
            RtspType = RtspStreamType.VideoAndAudio;
        }
        else
        {
            RtspType = RtspStreamType.VideoOnly;
        }

        base.OpenStream(token);

        port = int.Parse(NetworkAddressHelper.GetAddressPart(conParams.Address, AddressPart.Port, "554")); //554 - стандартный порт-заглушка (для случаев, когда в настройках он не задан)           
        ContentBase = string.Format("rtsp://{0}:{1}{2}", host, port, Path2);

        Client = new RtspSessionSecondary(conParams.Login, conParams.Password, RtspType, host, port, Path2, conParams.IsNarrow, SendKeepAlive,
            UseTcp, KeepAliveEnabled, UseSessionTimeout, conParams.IsIpv6Enabled);

        return Client.StartSession();
    }

    /// <summary>
    /// Client is cleared even when StopSession throws, so a later call will not stop it again; the
    /// exception is still rethrown.
    /// </summary>
    protected override void ClearSources()
    {
        //Закрываем сетевой поток
        try
        {
            if (Client != null)
            {
                Client.StopSession();
                Client = null;
            }
        }
        catch (Exception)
        {
            Client = null;
            throw;
        }
    }

    protected override void PlaybackLoop(CancellationToken token)
    {
        Client.StartStreaming(OnVideoData, OnAudioData, OnMetadata, token);
    }

    protected virtual void OnVideoData(byte[] data, bool marker)
    {
        if (data == null || data.Length == 0)
        {
            return;
        }

        MjpegSink.ProcessData(data, 0, data.Length);
    }

    protected virtual void OnAudioData(byte[] data, bool marker)
    {
        if (data == null || data.Length == 0)
            return;

        // AudioConfigBytes starts with a four-byte length (read with BitConverter, in machine byte
        // order) followed by the format name. The parameter text fills the remaining bytes. For
        // example, a length of 5 means bytes 4–8 hold the name and parameters start at byte 9.
        var lenFormat = BitConverter.ToInt32(Client.Connection.AudioConfigBytes, 0);
        var format = System.Text.Encoding.UTF8.GetString(Client.Connection.AudioConfigBytes, 4, lenFormat).Trim();

        RawSoundFrame frame = null;
        if (string.Compare(format, EncodingFormats.MPEG4_AAC.ToString(), true) == 0)
        {
            var spectToDecode = System.Text.Encoding.UTF8.GetString(Client.Connection.AudioConfigBytes, 4 + lenFormat, Client.Connection.AudioConfigBytes.Length - 4 - lenFormat);
            // Parameters are "name=value" pairs separated by ';'. config is parsed as hex; bitrate
            // is optional and stays 0 when it does not parse.
            var config = int.Parse(StringHelper.GetFieldValue(spectToDecode, "config", new[] { '=' }, new[] { ';' }),
                System.Globalization.NumberStyles.AllowHexSpecifier);
            var sizeLength = int.Parse(StringHelper.GetFieldValue(spectToDecode, "SizeLength", new[] { '=' }, new[] { ';' }));
            var indexLength = int.Parse(StringHelper.GetFieldValue(spectToDecode, "IndexLength", new[] { '=' }, new[] { ';' }));
            var indexDeltaLength = int.Parse(StringHelper.GetFieldValue(spectToDecode, "IndexDeltaLength", new[] { '=' }, new[] { ';' }));
            int bitrate = 0;
            int.TryParse(StringHelper.GetFieldValue(spectToDecode, "bitrate", new[] { '=' }, new[] { ';' }), out bitrate);
            frame = new RawRTPAACFrame(memoryManager.CreateReferencedBytesFrom(data), config, indexDeltaLength, indexLength, sizeLength, bitrate);
        }
        else if (string.Compare(format, EncodingFormats.G711U.ToString(), true) == 0)
        {
            // A null result from the decoder drops this packet without publishing anything.
            byte[] dec = AudioTranscoder.Decode(data); // декодирование со сжатия g711

            if (dec == null)
                return;

            frame = new RawG711UFrame(memoryManager.CreateReferencedBytesFrom(dec));
        }
        else if (string.Compare(format, EncodingFormats.G726.ToString(), true) == 0)
        {
            var spectToDecode = System.Text.Encoding.UTF8.GetString(Client.Connection.AudioConfigBytes, 4 + lenFormat, Client.Connection.AudioConfigBytes.Length - 4 - lenFormat);
            // For G726 the whole parameter text is parsed as one integer and multiplied by 1000.
            frame = new RawG726Frame(memoryManager.CreateReferencedBytesFrom(data), (int.Parse(spectToDecode)) * 1000, default(GBitOrder));
        }
        else if (string.Compare(format, EncodingFormats.AMR.ToString(), true) == 0)
        {
            frame = new RawGSMAMRFrame(memoryManager.CreateReferencedBytesFrom(data));
        }

        // Formats matching none of the four branches leave frame null and the data is dropped.
        if (frame == null) return;
        PublishRawFrame(frame);

        PushSecondaryFrame(frame);
    }

    protected virtual void OnMetadata(byte[] data)
    {
        if (data == null)
            return;

        if (data.Length == 0)
            return;
    }
}
