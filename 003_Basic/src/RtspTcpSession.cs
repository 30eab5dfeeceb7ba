/*
 * Runs an RTSP session over one TCP connection that comes from an injected factory.
 * InitializeConnection creates and connects the client. SendCommand and ReceiveResponse then write
 * requests to its stream and read replies from it through the base class's WriteRequest and
 * ReadResponse, and Teardown closes it. The tcpClient field is the shared state: it is null before
 * InitializeConnection succeeds and after Teardown, and derived classes use the same field.
 */
using System;
using System.IO;

public class RtspTcpSession : RtspConnectionBase
{
    protected Gardalor.ITcpClient tcpClient;

    protected readonly Gardalor.ITcpClientFactory clientFactory;

    public RtspTcpSession(RtspStreamSettings unitSettings, Gardalor.ITcpClientFactory tcpFactory)
        : base(unitSettings)
    {
        clientFactory = tcpFactory;
    }

    /// <summary>
    /// Video, audio and metadata all read the one TCP stream, and each access calls GetStream
    /// again; while tcpClient is null this throws NullReferenceException.
    /// </summary>
    public override Stream VideoStream => tcpClient.GetStream();

    public override Stream AudioStream => tcpClient.GetStream();

    public override Stream MetadataStream => VideoStream;

    /// <summary>
    /// With Host "cam", Port 554 and MediaPath "/live" this gives "cam:554/live".
    /// </summary>
    protected override string HostAddress => $"{Host}:{Port}{MediaPath}";

    protected override string ProtocolName => "TCP";

    public override bool Teardown()
    {
        bool closeResult = base.Teardown();
        try
        {
            if(tcpClient != null)
            {
                // Both timeouts drop to 1 before Close. If Close throws, tcpClient stays set and
                // the method returns false in place of the base result.
                tcpClient.SendTimeout = 1;
                tcpClient.ReceiveTimeout = 1;
                tcpClient.Close();
                tcpClient = null;
            }
        }
        catch(Exception e)
        {
            LogFacade.LogDebugException(e, "Error while closing RTSP TCP Client");
            return false;
        }
        return closeResult;
    }


    protected override bool InitializeConnection()
    {
        try
        {
            // A client left from an earlier attempt is closed first, so a reconnect never holds
            // two connections.
            if(tcpClient != null)
            {
                tcpClient.Close();
                tcpClient = null;
            }

            tcpClient = clientFactory.CreateTcpClient(IsNarrowBandwidth, UseInterleaved);
            // With PushDeviceChannel set, the text of ChannelId replaces Host as the name given to
            // Connect; Port is used either way.
            string hName = ConnectionParams.PushDeviceChannel ? ConnectionParams.ChannelId.ToString() : Host;
            tcpClient.Connect(hName, Port);
            return true;
        }
        catch(Exception e) 
            {
            // On any failure the half-built client is closed and cleared, so callers see false
            // rather than an exception and tcpClient is null again.
            if(tcpClient != null)
                {
                tcpClient.Close();
                tcpClient = null;
            }

            LogFacade.LogDebugException(e, "Could not establish connection to camera.");
            return false; 
            }
    }

    protected override bool SendCommand(string requestURI, Basic.Protocols.RtspRtp.Rtsp.RtspCommandType method)
    {
        try
        {
            return WriteRequest(tcpClient?.GetStream(), requestURI, method);
        }
        catch(Exception e) 
        {
            LogFacade.LogDebugException(e, "Ошибка при посылке данных камере по протоколу RTSP при установлении соединения.");
            return false;
        }
    }

    protected override string ReceiveResponse(int retryNum, Basic.Protocols.RtspRtp.Rtsp.RtspCommandType method)
    {
        try
        {
            return ReadResponse(tcpClient?.GetStream(), HeaderTerminator, retryNum, method, false);
        }
        catch(Exception e) 
        {
            LogFacade.LogDebugException(e, "Ошибка при чтении данных с камеры по протоколу RTSP при установлении соединения.");
            return null;
        }

    }

}
