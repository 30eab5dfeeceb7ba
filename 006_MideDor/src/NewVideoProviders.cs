/*
 * Opens an RTSP session to a camera and turns what it receives into frames: H.264 bytes go to the
 * shared depacketizer, and sound bytes become codec-specific raw sound frames.
 * HttpTcpFallbackStreamProvider first tries RTSP tunnelled over HTTP on the address port. If that
 * client fails to initialize, it builds an RTSP-over-TCP client on port 554 instead.
 * RtspStreamProvider goes straight to RTSP over TCP on the inherited Port. StartFrameReceiving
 * needs a successful OpenConnection first, because the client calls back into the video and sound
 * handlers. The sound handlers read the codec name and parameters from the client's sound
 * metadata.
 */
using System;
using System.Linq;

using Basic.Deprecated;
using Basic.Utils.Network;

using Gardalor.Config;
using Gardalor.Frames.Sound;
using Gardalor.RealTimeFrameProviding;

using MideDor.DevCon.MeritLilin.Models.DALTENIA.Basic.RTP.Core;

public abstract class HttpTcpFallbackStreamProvider : VideoStreamProviderBase2 {
    /// <summary>
    /// Replaced on each OpenConnection, so a failed HTTP client is dropped once the TCP fallback
    /// client is built.
    /// </summary>
    protected RtspClientBase rtspClient;

    /// <summary>
    /// One decoder per provider, reused for every G.711 packet instead of being built per call.
    /// </summary>
    protected G711Decoder audioDecoder =
        new G711Decoder(RawG711UFrame.Granularity());

    public HttpTcpFallbackStreamProvider(ConnectionParameters conParams, SubStreamParameters subParams)
        : base(conParams, subParams) {}

    protected override bool OpenConnection() {
        base.OpenConnection();
        bool bConnectionEstablished = false;
        // The port comes from the address, or from the default string "80" when the address has
        // none. Int32.Parse throws if that part is not numeric.
        Port = Int32.Parse(NetworkAddressHelper.GetAddressPart(conParams.Address, AddressPart.Port, "80"));

        // With sound on, the client asks for video and audio, otherwise video only. Credentials,
        // host, path and flags are the same in both cases.
        if (conParams.IsSoundOn) {
            rtspClient = new RtspOverHttpClient(
                conParams.Login, conParams.Password, RtspStreamType.VideoAndAudio,
                Host, Port, Path, conParams.IsNarrow, conParams.IsIpv6Enabled
            );
        }
        else {
            rtspClient = new RtspOverHttpClient(
                conParams.Login, conParams.Password, RtspStreamType.VideoOnly,
                Host, Port, Path, conParams.IsNarrow, conParams.IsIpv6Enabled
            );
        }
        bConnectionEstablished = rtspClient.Initialization();

        // A successful HTTP session returns at once, so only a failed Initialization reaches the
        // TCP fallback.
        if (bConnectionEstablished) return bConnectionEstablished;

        Logger.Warn("Ошибка при подключении к камере по RTP over HTTP, сейчас будет выполнена попыка подключения по RTP over TCP.");

        // The fallback always uses 554 and overwrites Port, so after a fallback Port no longer
        // matches the address.
        Port = 554;
        if (conParams.IsSoundOn) {
            rtspClient = new RtspOverTcpClient(
                conParams.Login, conParams.Password, RtspStreamType.VideoAndAudio,
                Host, Port, Path, conParams.IsNarrow, conParams.IsIpv6Enabled
            );
        }
        else {
            rtspClient = new RtspOverTcpClient(
                conParams.Login, conParams.Password, RtspStreamType.VideoOnly,
                Host, Port, Path, conParams.IsNarrow, conParams.IsIpv6Enabled
            );
        }
        // The TCP result is returned as is, so failing both transports gives false.
        return rtspClient.Initialization();
    }

    protected override void CloseConnection() {
        try {
            if (rtspClient != null) {
                rtspClient.Shutdown();
                rtspClient = null;
            }
        }
            // на процессе прерывания получения фреймов генерация ошибок - не инфо
        catch (Exception) {
            // The field is cleared before rethrowing, so a later close does not call Shutdown on
            // the same client again.
            rtspClient = null;
            throw;
        }
    }

    /// <summary>
    /// rtspClient is set only by OpenConnection and cleared by CloseConnection, so this must run
    /// between the two.
    /// </summary>
    protected override void StartFrameReceiving() {
        // В метод передается Action-делегат для обработки полученного фрейма 
        rtspClient.RecieveFrameFromCam(OnVIDEOFrameRecieve,
                                       OnSoundDataReceived);
    }

    protected virtual void OnVIDEOFrameRecieve(byte[] VIDEOBytes, bool IsItFinalPortion) {
        if (VIDEOBytes == null || VIDEOBytes.Length == 0) return;

        // Cuts the received portion at H.264 start codes into separate NAL units.
        var rawFrames = NalUnitSplitter.SplitBytes(VIDEOBytes, FrameStartCodes.GetFrameStartBytes(VideoStreamFormats.H264));
        if (rawFrames.Count > 0) {
            // Every unit except the last is passed as not final, because only the end of the
            // portion can end a frame. For example, with three units the first two pass false and
            // the third passes IsItFinalPortion.
            for (int i = 0; i < rawFrames.Count - 1; ++i) {
                // FrameIndex is passed by ref so the depacketizer can advance the shared counter
                // while storing.
                h264Depacketizer.DecodeProtocolReadedBOAndStore(rawFrames[i], 0, rawFrames[i].Length, false, 
                                                                StreamId, ref FrameIndex);
            }

            h264Depacketizer.DecodeProtocolReadedBOAndStore(rawFrames.Last(), 0, rawFrames.Last().Length, IsItFinalPortion, 
                                                            StreamId, 
                                                            ref FrameIndex);
        }
    }

    protected virtual void OnSoundDataReceived(byte[] SOUNDBytes, bool IsItFinalPortion) {
        if (SOUNDBytes == null || SOUNDBytes.Length == 0) return;

        // The metadata holds an Int32 name length at bytes 0-3, then the codec name in UTF-8, then
        // the codec parameters. For a length of 3, the name is bytes 4-6 and the parameters start
        // at byte 7.
        int lenCodecName = BitConverter.ToInt32(rtspClient.m_kSoundStore.SoundProtocolMetaData, 0);
        string codecName = System.Text.Encoding.UTF8.GetString(rtspClient.m_kSoundStore.SoundProtocolMetaData, 4, lenCodecName).Trim();

        RawSoundFrame rframe = null;
        // Codec names are compared case-insensitively against the EncodingFormats names.
        if (String.Compare(codecName, EncodingFormats.RTP_AAC.ToString(), true) == 0) {
            string sdpInf = System.Text.Encoding.ASCII.GetString(
                rtspClient.m_kSoundStore.SoundProtocolMetaData, 4 + lenCodecName,
                rtspClient.m_kSoundStore.SoundProtocolMetaData.Length - 4 - lenCodecName);
            // config is parsed as hexadecimal. SizeLength, IndexLength and IndexDeltaLength below
            // are decimal, and Int32.Parse throws if any of them is missing or malformed.
            int config = Int32.Parse(ConfigParser.ExtractValue(sdpInf, @"config", new char[] { '=' }, new char[] { ';' }),
                                     System.Globalization.NumberStyles.AllowHexSpecifier);
            int sizeLength =
                Int32.Parse(ConfigParser.ExtractValue(sdpInf, @"SizeLength", new char[] { '=' }, new char[] { ';' }));
            int indexLength =
                Int32.Parse(ConfigParser.ExtractValue(sdpInf, @"IndexLength", new char[] { '=' }, new char[] { ';' }));
            int indexDeltaLength =
                Int32.Parse(ConfigParser.ExtractValue(sdpInf, @"IndexDeltaLength", new char[] { '=' }, new char[] { ';' }));
            int bitrate = 0;
            // bitrate is optional: when it is absent or unparsable, TryParse leaves it at 0.
            Int32.TryParse(ConfigParser.ExtractValue(sdpInf, @"bitrate", new char[] { '=' }, new char[] { ';' }), out bitrate);

            rframe =
                new RawRTPAACFrame(ReferencedBytes.CreateReferencedBytesFrom(SOUNDBytes), 
                                   config, indexDeltaLength, indexLength, sizeLength, bitrate);
        }
        else if (String.Compare(codecName, EncodingFormats.G711.ToString(), true) == 0) {
            // A null result from the decoder means no samples yet, so the packet yields no frame
            // and nothing is stored or raised.
            byte[] b = audioDecoder.DecodeProtocolReadedBO(SOUNDBytes);
            if (b == null) return;
            rframe = new RawG711UFrame(ReferencedBytes.CreateReferencedBytesFrom(b));
        }
        else if (String.Compare(codecName, EncodingFormats.G726.ToString(), true) == 0) {
            string sRate = System.Text.Encoding.ASCII.GetString(
                rtspClient.m_kSoundStore.SoundProtocolMetaData, 4 + lenCodecName,
                rtspClient.m_kSoundStore.SoundProtocolMetaData.Length - 4 - lenCodecName);
            // The parameter text is the rate in thousands, so "32" gives 32 * 1000 = 32000.
            rframe = new RawG726Frame(ReferencedBytes.CreateReferencedBytesFrom(SOUNDBytes), 
                                      Int32.Parse(sRate) * 1000, GBitOrder.MSBFirst);
        }
        else if (String.Compare(codecName, EncodingFormats.AMR.ToString(), true) == 0) {
            rframe = new RawGSMAMRFrame(ReferencedBytes.CreateReferencedBytesFrom(SOUNDBytes));
        }

        // The frame goes both to the shared store and to the provider's own frame event. For a
        // codec matching none of the four branches, rframe is still null here.
        FrameProviderBase2.Store_FrameReceived(rframe);
        base.ThisSRC_FrameReceived(rframe);
    }
}

public abstract class RtspStreamProvider : VideoStreamProviderBase2 {
    /// <summary>
    /// Private here, so subclasses cannot reach the client as they can in
    /// HttpTcpFallbackStreamProvider.
    /// </summary>
    private RtspClientBase rtspClient;
    protected G711Decoder audioDecoder =
        new G711Decoder(RawG711UFrame.Granularity());

    public RtspStreamProvider(ConnectionParameters conParams, SubStreamParameters subParams)
        : base(conParams, subParams) {}

    /// <summary>
    /// This version connects only over TCP and keeps whatever Port is already set, with no parsing
    /// from the address and no fallback.
    /// </summary>
    protected override bool OpenConnection() {
        base.OpenConnection();

        if (conParams.IsSoundOn) {
            rtspClient = new RtspOverTcpClient(
                conParams.Login, conParams.Password, RtspStreamType.VideoAndAudio,
                Host, Port, Path, conParams.IsNarrow, conParams.IsIpv6Enabled
            );
        }
        else {
            rtspClient = new RtspOverTcpClient(
                conParams.Login, conParams.Password, RtspStreamType.VideoOnly,
                Host, Port, Path, conParams.IsNarrow, conParams.IsIpv6Enabled
            );
        }

        return rtspClient.Initialization();
    }

    protected override void CloseConnection() {
        try {
            if (rtspClient != null) {
                rtspClient.Shutdown();
                rtspClient = null;
            }
        }
            // на процессе прерывания получения фреймов генерация ошибок - не инфо
        catch (Exception) {
            // The field is not cleared here, so after a failed Shutdown rtspClient still holds the
            // old client.
            throw;
        }
    }

    /// <summary>
    /// Valid only after OpenConnection has succeeded and before CloseConnection has run.
    /// </summary>
    protected override void StartFrameReceiving() {
        // В метод передается Action-делегат для обработки полученного фрейма 
        rtspClient.RecieveFrameFromCam(OnVIDEOFrameRecieve,
                                       OnSoundDataReceived);
    }

    protected virtual void OnVIDEOFrameRecieve(byte[] VIDEOBytes, bool IsItFinalPortion) {
        if (VIDEOBytes == null || VIDEOBytes.Length == 0) return;

        var rawFrames = NalUnitSplitter.SplitBytes(VIDEOBytes, FrameStartCodes.GetFrameStartBytes(VideoStreamFormats.H264));
        if (rawFrames.Count > 0) {
            // Same final-flag rule as the fallback provider: only the last unit carries
            // IsItFinalPortion.
            for (int i = 0; i < rawFrames.Count - 1; ++i) {
                h264Depacketizer.DecodeProtocolReadedBOAndStore(rawFrames[i], 0, rawFrames[i].Length, false, StreamId, ref FrameIndex);
            }

            h264Depacketizer.DecodeProtocolReadedBOAndStore(rawFrames.Last(), 0, rawFrames.Last().Length, IsItFinalPortion, StreamId, ref FrameIndex);
        }
    }

    protected virtual void OnSoundDataReceived(byte[] SOUNDBytes, bool IsItFinalPortion) {
        if (SOUNDBytes == null || SOUNDBytes.Length == 0) return;

        // The metadata layout and codec dispatch are the same as in
        // HttpTcpFallbackStreamProvider.OnSoundDataReceived.
        int lenCodecName = BitConverter.ToInt32(rtspClient.m_kSoundStore.SoundProtocolMetaData, 0);
        string codecName = System.Text.Encoding.UTF8.GetString(rtspClient.m_kSoundStore.SoundProtocolMetaData, 4, lenCodecName).Trim();

        RawSoundFrame rframe = null;
        if (String.Compare(codecName, EncodingFormats.RTP_AAC.ToString(), true) == 0) {
            string sdpInf = System.Text.Encoding.ASCII.GetString(
                rtspClient.m_kSoundStore.SoundProtocolMetaData, 4 + lenCodecName,
                rtspClient.m_kSoundStore.SoundProtocolMetaData.Length - 4 - lenCodecName);
            int config = Int32.Parse(ConfigParser.ExtractValue(sdpInf, @"config", new char[] { '=' }, new char[] { ';' }),
                                     System.Globalization.NumberStyles.AllowHexSpecifier);
            int sizeLength =
                Int32.Parse(ConfigParser.ExtractValue(sdpInf, @"SizeLength", new char[] { '=' }, new char[] { ';' }));
            int indexLength =
                Int32.Parse(ConfigParser.ExtractValue(sdpInf, @"IndexLength", new char[] { '=' }, new char[] { ';' }));
            int indexDeltaLength =
                Int32.Parse(ConfigParser.ExtractValue(sdpInf, @"IndexDeltaLength", new char[] { '=' }, new char[] { ';' }));
            int bitrate = 0;
            Int32.TryParse(ConfigParser.ExtractValue(sdpInf, @"bitrate", new char[] { '=' }, new char[] { ';' }), out bitrate);

            rframe =
                new RawRTPAACFrame(ReferencedBytes.CreateReferencedBytesFrom(SOUNDBytes), 
                                   config, indexDeltaLength, indexLength, sizeLength, bitrate);
        }
        else if (String.Compare(codecName, EncodingFormats.G711.ToString(), true) == 0) {
            byte[] b = audioDecoder.DecodeProtocolReadedBO(SOUNDBytes);
            if (b == null) return;
            rframe = new RawG711UFrame(ReferencedBytes.CreateReferencedBytesFrom(b));
        }
        else if (String.Compare(codecName, EncodingFormats.G726.ToString(), true) == 0) {
            string sRate = System.Text.Encoding.ASCII.GetString(
                rtspClient.m_kSoundStore.SoundProtocolMetaData, 4 + lenCodecName,
                rtspClient.m_kSoundStore.SoundProtocolMetaData.Length - 4 - lenCodecName);
            // Rate text multiplied by 1000, e.g. "24" gives 24000. This throws if the parameters
            // are not a plain integer.
            rframe = new RawG726Frame(ReferencedBytes.CreateReferencedBytesFrom(SOUNDBytes), 
                                      Int32.Parse(sRate) * 1000, GBitOrder.MSBFirst);
        }
        else if (String.Compare(codecName, EncodingFormats.AMR.ToString(), true) == 0) {
            rframe = new RawGSMAMRFrame(ReferencedBytes.CreateReferencedBytesFrom(SOUNDBytes));
        }

        FrameProviderBase2.Store_FrameReceived(rframe);
        base.ThisSRC_FrameReceived(rframe);
    }
}
