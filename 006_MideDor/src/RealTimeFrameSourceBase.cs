/*
 * Two camera stream sources that connect a StreamSession3 and pass received chunks into a
 * VideoStreamDecoder, which hands decoded frames to OnRawVideoFrame. OpenStream must run before
 * PlaybackLoop, because the loop uses the session it creates, and ClearSources drops that session.
 * Chunks pass through a NalUnitValidator that an optional parameter switches on. The camera
 * subclass reads host and port from the configured address, then on each connection check replaces
 * the port with one read from the camera's HTTP port page.
 */
using System;
using System.Threading;
using System.Net;

using Gardalor.RealTimeFrameProviding;

using Basic.Data;
using Basic.Utils.Network;
using Gardalor.Frames.Video;
using System.ServiceModel.Dispatcher;

public abstract class RealTimeFrameSourceBase : CameraStreamBase
{
    private readonly VideoCodec2 _nalUnitValidator;

    private VideoStreamDecoder _frameSource;
    protected StreamSession3 _session;

    public RealTimeFrameSourceBase(ConnectionParameters conParams, SubStreamParameters subParams) : base(conParams, subParams)
    {
        // Validation is off unless the optional parameter is set, and the flag goes straight to
        // the validator.
        var nalIsEnabled = base.GetOptionalParameter(
            "usenalunitvalidation", false);

        this._nalUnitValidator = new NalUnitValidator(
            nalIsEnabled);
    }

    protected override bool OpenStream(CancellationToken b)
    {
        // The same port fills both port arguments, and the result of Connect is returned as the
        // result of the open.
        this._session = new StreamSession3(
            this.ipAddress,
            this.port,
            this.port,
            this.conParams.IsNarrow,
            this.credentials, 2,
            this.conParams.Id,
            this.conParams.IsIpv6Enabled);

        return this._session.Connect();
    }

    protected override void ClearSources()
    {
        try
        {
            // The null check turns repeated calls into a no-op once the session has been cleared.
            if (this._session != null)
            {
                this._session.Disconnect();
                this._session = null;
            }
        }
        catch (Exception)
        {
            // The field is cleared before rethrowing so that a failed Disconnect isn't retried on
            // the same session next time.
            this._session = null;
            throw;
        }
    }

    protected override void PlaybackLoop(CancellationToken cancellationToken)
    {
        // Each loop run gets a fresh decoder, and the frame handler is attached before the receive
        // loop can deliver data.
        this._frameSource = new VideoStreamDecoder(
            this.memoryManager);

        this._frameSource.FrameReceived +=
            this.OnRawVideoFrame;

        this._session.RunReceiveLoop(
            this.OnDataReceived,
            this.OnRawDataReceived,
            cancellationToken);
    }

    protected virtual void OnDataReceived(
        ByteDataChunk dataChunk)
    {
        this._frameSource.Submit(
            dataChunk, true, this._nalUnitValidator);
    }

    /// <summary>
    /// Empty hook that subclasses override to see raw chunks.
    /// </summary>
    protected virtual void OnRawDataReceived(
        ByteDataChunk dataChunk)
    {
    }
}

public class CameraFrameSource : RealTimeFrameSourceBase
{

    public CameraFrameSource(
        ConnectionParameters conParams,
        SubStreamParameters subParams)
        : base(conParams, subParams)
    {
        // Int32.Parse throws if the port text isn't numeric, so a malformed address makes
        // construction fail.
        this.host =
                  NetworkAddressHelper.GetAddressPart(conParams.Address, AddressPart.Host,
                      conParams.Address);
        this.port =
            Int32.Parse(NetworkAddressHelper.GetAddressPart(conParams.Address, AddressPart.Port,
            "80"));
    }

    protected override bool CheckConnection(CancellationToken b)
    {
        // Overwrites the port parsed in the constructor on every check, using either the detected
        // port or 4520.
        this.port = this.DetectDataPort();
        return base.CheckConnection(b);
    }

    private int DetectDataPort()
    {
        try
        {
            string[] confRedo =
            CameraHttpClient3.GetConfig(
                this.Credentials2,
                $"http://{conParams.Address}{"/home/network_port.cgi"}");

            Logger.Log(
                "Определение порта данных." + Environment.NewLine + "Запрос: " +
                $"http://{conParams.Address}/home/network_port.cgi" +
                Environment.NewLine + "Ответ: " + string.Join("\n", confRedo));

            string PortInfo = string.Empty;
            for (int i = 0; i < confRedo.Length; i++)
            {
                // Quotes are stripped from the matching line before the value field is read, so
                // value="4520" becomes value=4520.
                if (confRedo[i].Contains("id=\"VnpPort\""))
                {
                    confRedo[i] = confRedo[i].Replace("\"", "");
                    PortInfo = confRedo[i].GetFieldValue("value",
                        new[] { '=' }, new[] { ' ' });
                    break;
                }
            }

            // If no line matched, PortInfo stays empty and Int32.Parse throws, which falls into
            // the catch and its 4520 fallback.
            return Int32.Parse(PortInfo);
        }
        catch (Exception exp)
        {
            ErrorLogger.LogError(
                exp, "Определение порта данных не удалось." + Environment.NewLine + exp.Message);
            return 4520;
        }
    }

    public static void SetCameraSettings(ConnectionParameters conParams,
        SubStreamParameters subParams)
    {
        NetworkCredential AceessData = new NetworkCredential(conParams.Login,
            conParams.Password);
        string RtspUrl = NetworkAddressHelper.GetAddressPart(conParams.Address, AddressPart.Host,
            conParams.Address);
        int PortRtsp = Int32.Parse(NetworkAddressHelper.GetAddressPart(conParams.Address,
            AddressPart.Port, "80"));
    }
}
