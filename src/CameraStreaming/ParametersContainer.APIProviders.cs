/*
 * Two frame-dispatcher connections turn a camera's network output into frames.
 * HttpStreamConnection3 opens one HTTP GET with timeouts and optional Basic authentication, then
 * keeps the request, response and body stream in fields until ClearSources releases them.
 * CameraStreamConnection first reads a data port from the device's web page, then builds an RTSP
 * stream client for that address, port and channel. In PlaybackLoop it hands the client two
 * callbacks that wrap JPEG pictures and audio packets into typed frames and raise the dispatcher's
 * events. OpenStream must succeed before PlaybackLoop runs, because playback uses the client that
 * OpenStream creates.
 */
#region

using System;
using System.IO;
using System.Net;
using System.Threading;
using Gardalor.Frames.Sound;
using Gardalor.Frames.Video;
using Gardalor.RealTimeFrameProviding;
using MideDor.DevCon.IPc.Video;
using Basic.Utils.Network;

#endregion

namespace CameraStreaming;

/// <summary>
/// Holds the open request, response and body stream between OpenStream and ClearSources; no
/// playback loop is overridden here, so a derived type has to read responseStream.
/// </summary>
public abstract class HttpStreamConnection3 : StreamHelpers.FrameDispatcher
{
    protected HttpWebRequest httpRequest;
    protected HttpWebResponse httpResponse;
    protected Stream responseStream;

    /// <summary>
    /// Used for both the connection timeout and the read/write timeout of the request.
    /// </summary>
    protected int readTimeoutMs;

    public HttpStreamConnection3(ConnectionParameters connectionParameters, SubStreamParameters subStreamParameters)
        : base(connectionParameters, subStreamParameters)
    {
        // The base value is 15000 ms, so an HD stream gets 45000 ms after the tripling below.
        readTimeoutMs = 15000;

        if (IsHdStream())
            readTimeoutMs *= 3;
    }

    protected override bool OpenStream(CancellationToken killSwitch)
    {
        // A fresh id on every open lets each reconnect be told apart, and the received-data
        // counter restarts with it.
        ConnectionId = Guid.NewGuid();

        ReceivedDataCounter = 0;

        StreamHelpers.Logger.AddLogMessage(@"Installing the HTTP connection with the host." + @"Get-query: " + StreamUrl);

        httpRequest = (HttpWebRequest) WebRequest.Create(StreamUrl);
        httpRequest.Method = "GET";
        httpRequest.UserAgent = StreamHelpers.AppSettings.UserAgent;
        // Timeout limits GetResponse, while ReadWriteTimeout limits each later read from
        // responseStream.
        httpRequest.Timeout = readTimeoutMs;
        httpRequest.ReadWriteTimeout = readTimeoutMs;

        // Setting Proxy to null makes the request bypass any proxy configuration under Mono on
        // Windows.
        if (StreamHelpers.AppSettings.IsWindowsWithMono())
            httpRequest.Proxy = null;


        // The header is sent when either value is non-empty, so a user name with an empty password
        // still authenticates.
        if (!string.IsNullOrEmpty(Credentials.UserName) || !string.IsNullOrEmpty(Credentials.Password))
        {
            var auth = StreamHelpers.Base64Helper.GetBasicAuthentication(Credentials.UserName,
                Credentials.Password);

            httpRequest.Headers.Add(HttpRequestHeader.Authorization, string.Format("Basic {0}", auth));
        }


        // GetResponse throws on an HTTP error or a timeout, and the exception leaves OpenStream
        // instead of a false result; true means a body stream was obtained.
        httpResponse = (HttpWebResponse) httpRequest.GetResponse();

        responseStream = httpResponse.GetResponseStream();


        return true;
    }

    /// <summary>
    /// The request is aborted first so that pending work on it is cancelled, then the stream and
    /// response are closed; nulling each field makes a repeated call do nothing.
    /// </summary>
    protected override void ClearSources()
    {
        if (httpRequest != null)
        {
            httpRequest.Abort();
            httpRequest = null;
        }

        if (responseStream != null)
        {
            responseStream.Close();
            responseStream = null;
        }

        if (httpResponse != null)
        {
            httpResponse.Close();
            httpResponse = null;
        }
    }

}

public class CameraStreamConnection : StreamHelpers.FrameDispatcher
{
    /// <summary>
    /// Created by each successful pass through OpenStream and set to null by ClearSources.
    /// </summary>
    private RtspStreamClient m_packProcessor;
    private byte m_channel;

    public CameraStreamConnection(ConnectionParameters connectionParameters, SubStreamParameters subStreamParameters)
        : base(connectionParameters, subStreamParameters)
    {
    }

    protected override bool OpenStream(CancellationToken killSwitch)
    {
        serverAddress = StreamHelpers.NetworkAddressHelper.GetIPv4WithPort(DeviceSettings.Address, AddressPart.Full, DeviceSettings.Address);

        // Only a multi-channel server gets its configured channel number; any other device uses
        // channel 0.
        if (DeviceSettings.IsMultiChannelServer)
        {
            m_channel = (byte) DeviceSettings.ChannelNum;
        }
        else
        {
            m_channel = 0;
        }

        // When no port can be scraped, OpenStream returns false before any client is created.
        var p = GetPortFromLoginPage();

        if (string.IsNullOrEmpty(p))
            return false;


        // int.Parse throws FormatException if the scraped text is not a number.
        serverPort = int.Parse(p);

        m_packProcessor = new RtspStreamClient(Credentials, serverAddress,
                                               serverPort, m_channel,
                                               MideDor.DevCon.IPc.Video.BSeriesType.B10xx,
                                               SubStreamSettings.StreamType,
                                               DeviceSettings.Id,
                                               DeviceSettings.IsIpv6Enabled);

        // The client's Connect result becomes the result of OpenStream.
        return m_packProcessor.Connect();
    }

    /// <summary>
    /// If freeing throws, the reference is still dropped before rethrowing, so a later call does
    /// not reuse a half-freed client.
    /// </summary>
    protected override void ClearSources()
    {
        try
        {
            if (m_packProcessor != null)
            {
                m_packProcessor.DisconnectAndFree();
                m_packProcessor = null;
            }
        }
        catch (Exception)
        {
            m_packProcessor = null;
            throw;
        }
    }

    protected override void PlaybackLoop(CancellationToken killSwitch)
    {
        m_packProcessor.Start(new VideoFrameHandler(ProcessPicPackage), new AudioFrameHandler(ProcessSoundPackage));
    }

    /// <summary>
    /// Fetches the device's root page and searches it for a form field whose first option holds the
    /// port, returning the quoted text after the marker, or null when neither marker is found.
    /// </summary>
    private string GetDataPort()
    {
        string[] lines =
            StreamHelpers.HttpHelper2.MakeGetQuery(Credentials, string.Format("http://{0}", DeviceSettings.Address));

        StreamHelpers.Logger.AddLogMessage(@"Defining the data port." +
                             Environment.NewLine + @"Request: " + string.Format("http://{0}", DeviceSettings.Address) +
                             Environment.NewLine + @"Answer: " +
                             string.Join("\n", lines));

        // The whole page is scanned for the login form before the config form is tried, so the
        // login value wins even if the config marker comes earlier in the page.
        foreach (string line in lines)
        {
            if (line.Contains(@"document.fmlogin.port.options[0]"))
            {
                return TextParser.ExtractBetweenChars(line, @"document.fmlogin.port.options[0]", new[] {'\''}, new[] {'\''});
            }
        }

        foreach (string line in lines)
        {
            if (line.Contains(@"document.outcfg_frm.port.options[0]"))
            {
                return TextParser.ExtractBetweenChars(line, @"document.outcfg_frm.port.options[0]", new[] {'\''}, new[] {'\''});
            }
        }

        return null;
    }

    /// <summary>
    /// Both port lookups share one scrape, so they always give the same result.
    /// </summary>
    protected override string GetPortFromLoginPage()
    {
        return GetDataPort();
    }

    protected override string GetPortFromConfigPage()
    {
        return GetDataPort();
    }

    /// <summary>
    /// Only pictures that begin with the JPEG start-of-image bytes FF D8 are forwarded as MJPEG
    /// frames; any other payload is dropped without notice.
    /// </summary>
    private void ProcessPicPackage(byte[] picFrame, Guid physicalSourceId, ref long timeCounter907)
    {
        if (picFrame == null || picFrame.Length == 0)
            return;

        if (picFrame[0] == 0xff && picFrame[1] == 0xd8)
        {
            var voidFrame = new RawMJPEGFrame();
            StreamHelpers.FrameDispatcher.PrepareFrame(voidFrame);

            voidFrame.UndecodedRefData = BufferConverter.CreateRefData(picFrame);
            OnVideoFrameReceived(voidFrame);
        }
    }

    private void ProcessSoundPackage(byte[] soundFrame, PacketMetadata soundInfo,
                                     Guid physicalSourceId,
                                     ref long timeCounter95)
    {
        // Audio is also dropped when sound is switched off for the device.
        if (soundFrame == null || soundFrame.Length == 0 || !DeviceSettings.IsSoundOn)
            return;

        // The cast throws InvalidCastException if the client passes a different metadata type.
        var concreteInfo = (AudioPacketHeader) soundInfo;

        RawSoundFrame rawSoundFrame = null;

        // Codec 1 becomes G.726 with the packet's bit rate and sample rate, 3 becomes G.711 A-law,
        // 7 becomes G.711 µ-law and 6 becomes PCM; any other code throws inside the callback.
        if (concreteInfo.CodecType == 1)
            rawSoundFrame = new RawG726Frame(BufferConverter.CreateRefData(soundFrame),
                                             concreteInfo.BitsPerSecond, GBitOrder.Normal,
                                             concreteInfo.G726AudioSampleRate);
        else if (concreteInfo.CodecType == 3)
            rawSoundFrame = new RawG711AFrame(BufferConverter.CreateRefData(soundFrame));
        else if (concreteInfo.CodecType == 7)
            rawSoundFrame = new RawG711UFrame(BufferConverter.CreateRefData(soundFrame));
        else if (concreteInfo.CodecType == 6)
            rawSoundFrame = new RawPCMFrame { UndecodedRefData = BufferConverter.CreateRefData(soundFrame) };
        else
            throw new Exception(@"This type of codec is not supported: " + concreteInfo.CodecType);

        StreamHelpers.FrameDispatcher.PrepareFrame(rawSoundFrame);

        OnSoundFrameReceived(rawSoundFrame);
    }

    /// <summary>
    /// Builds the credential, address and port exactly as a connection would; the port defaults to
    /// "80", and a non-numeric port makes int.Parse throw, while nothing is returned.
    /// </summary>
    public static void ValidateConnectionParameters(ConnectionParameters connectionParameters,
                                                    SubStreamParameters subStreamParameters)
    {
        var credentials = new NetworkCredential(connectionParameters.Login, connectionParameters.Password);

        var ip = StreamHelpers.NetworkAddressHelper.GetIPv4WithPort(connectionParameters.Address, AddressPart.Full,
                                                                    connectionParameters.Address);
        var port = int.Parse(StreamHelpers.NetworkAddressHelper.GetIPv4WithPort(connectionParameters.Address, AddressPart.Port, "80"));
    }
}
