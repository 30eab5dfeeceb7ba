/*
 * Provides camera frame providers built on FrameProviderBase9. SingleChannelStreamBase connects a
 * StreamClient and passes each received chunk to a FrameAssembler3 with a plain codec context.
 * HttpCameraStream2 extends DualChannelStreamBase and asks the camera over HTTP for its data port
 * before the connection opens. For both, Open creates and connects the client, SetupPipeline then
 * wires the assembler and the chunk handlers, and Close disconnects and clears the client.
 * KeyedStream wraps a stream and stores a key array and an XOR byte with it.
 */
using System;
using System.IO;
using System.Net;
using Gardalor.RealTimeFrameProviding;
using Basic.Data;
using Basic.Utils.Network;

public abstract class SingleChannelStreamBase : FrameProviderBase9 {
    private FrameAssembler3 _frameAssembler;
    protected StreamClient    _client;
    private readonly IFrameContext _frameContext = new PlainVideoCodec();
    
    public SingleChannelStreamBase(Gardalor.RealTimeFrameProviding.ConnectionParameters conParams, SubStreamParameters subParams)
        : base(conParams, subParams)
    {
    }

    protected override bool Open() {
        // The client is built from Host and Port, so both must be set before Open runs; Port is
        // passed twice, and 1 is passed where DualChannelStreamBase passes 2.
        _client = new StreamClient(Host, Port, Port, conParams.IsNarrow, CameraCredentials, 1, conParams.Id, conParams.IsIpv6Enabled);
        return _client.Connect();
    }

    protected override void Close() {
        try {
            if (_client != null) {
                _client.Disconnect();
                _client = null;
            }
        } catch (Exception) {
            // Clearing the field before rethrowing leaves _client null even when Disconnect fails,
            // so a repeated Close skips Disconnect.
            _client = null;
            throw;
        }
    }

    protected override void SetupPipeline() {
        // Must run after Open because it uses _client; the assembler is hooked to OnFrameReceived
        // before SetHandlers, so the first chunk already has somewhere to go.
        _frameAssembler = new FrameAssembler3(ReferencedBytes);
        _frameAssembler.FrameReceived += OnFrameReceived;
        _client.SetHandlers(OnChunkReceived, OnChunkIgnored);
    }

    protected virtual void OnChunkReceived(ByteDataChunk b) {
        _frameAssembler.Submit(b, true, _frameContext);
    }

    protected virtual void OnChunkIgnored(ByteDataChunk b) {

    }
}

public class HttpCameraStream2 : DualChannelStreamBase {
    public HttpCameraStream2(Gardalor.RealTimeFrameProviding.ConnectionParameters conParams, SubStreamParameters subParams)
        : base(conParams, subParams) {

        Host = NetworkAddressHelper.GetAddressPart(conParams.Address, AddressPart.Host, conParams.Address);
        Port = int.Parse(NetworkAddressHelper.GetAddressPart(conParams.Address, AddressPart.Port, "80"));
    }

    protected override bool Open() {
        // The port read from the camera replaces the constructor's port before base.Open, which
        // builds the StreamClient from Port.
        Port = RequestDataPort();
        return base.Open();
    }

    private int RequestDataPort() {
        try {
            string[] lines = HttpHelper3.GetLines(CameraCredentials,
                                                                                            string.Format("http://{0}{1}", conParams.Address, "/home/network_port.cgi"));
            Logger.Debug("Определение порта данных." + Environment.NewLine +
                "Запрос: " + string.Format("http://{0}/home/network_port.cgi", conParams.Address) + Environment.NewLine +
                "Ответ: " + string.Join("\n", lines));
            // If no line contains id="VnpPort", port stays empty, int.Parse throws, and the catch
            // returns 4520.
            string port = string.Empty;
            for (int i = 0; i < lines.Length; i++) {
                if (lines[i].Contains("id=\"VnpPort\"")) {
                    // Quotes are stripped so the extracted value is a bare number that int.Parse
                    // can read.
                    lines[i] = lines[i].Replace("\"", "");
                    port = ConfigParser.ExtractValue(lines[i], "value", new[] { '=' }, new[] { ' ' });
                    break;
                }
            }
            return int.Parse(port);
        } catch (Exception e) {
            Logger.Error(e, "Определение порта данных не удалось.\r\n" + e.Message);
            return 4520;
        }

    }

    public static void SetCameraSettings(ConnectionParameters conParams, SubStreamParameters subParams) {
        var creds = new NetworkCredential(conParams.Login, conParams.Password);
        var host = NetworkAddressHelper.GetAddressPart(conParams.Address, AddressPart.Host, conParams.Address);
        var port = int.Parse(NetworkAddressHelper.GetAddressPart(conParams.Address, AddressPart.Port, "80"));
    }
}

public class KeyedStream : StreamWrapperBase {
    public byte[] Key;
    public byte XorValue;

    public KeyedStream(Stream stream, byte[] key, byte xorValue)
        : base(stream)
    {
        Key = key;
        XorValue = xorValue;
    }
}
