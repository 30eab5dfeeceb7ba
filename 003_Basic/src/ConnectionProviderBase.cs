/*
 * Opens an HTTP media stream for a camera connection. OpenStream asks the subclass for the media
 * path, then builds an HttpStreamClient from the host and port, the credentials, the
 * secure-connection flag and the shared request settings, and opens it. ClearSources closes that
 * client. Host and port are each worked out once and cached, and ChangePortNumber replaces the
 * cached port, so the new port is used from the next OpenStream on.
 */
using System.Threading;




public abstract class ConnectionProviderBase : CameraStreamBase {
    protected HttpStreamClient streamClient;
    private string hostAddress;
    private int? port;
    protected abstract string GetMediaPath();
    /// <summary>
    /// Looked up from the connection parameters on first read and then kept; a null result is not
    /// stored, so it is looked up again on the next read.
    /// </summary>
    protected string HostAddress {
        get {
            return this.hostAddress ?? (this.hostAddress = ConnectionParametersExtensions.GetIpAddress(conParams));
        }
    }
    protected int Port {
        get {
            if (!this.port.HasValue) {
                this.port = new int?(this.GetDefaultPort());
            }
            return this.port.Value;
        }
    }
    /// <summary>
    /// Passed to every HttpStreamClient that OpenStream builds, so subclasses set the method, body
    /// or preemptive auth here before the stream opens.
    /// </summary>
    protected HttpRequestSettings requestSettings = new HttpRequestSettings();
    protected ConnectionProviderBase(Gardalor.RealTimeFrameProviding.ConnectionParameters conParams, Gardalor.RealTimeFrameProviding.SubStreamParameters subParams) : base (conParams, subParams) {
    }
    protected ConnectionProviderBase(Gardalor.RealTimeFrameProviding.ConnectionParameters conParams, Gardalor.RealTimeFrameProviding.ArchiveSubStreamParameters subParams) : base (conParams, subParams) {
    }
    // 006 AudioStreamProvider3.cs calls it before the stream opens. The port the stream connects to is
    // the given one, whatever port the address holds.
    protected void ChangePortNumber(int portNumber) {
        this.port = portNumber;
    }
    protected virtual int GetDefaultPort() {
        return ConnectionParametersExtensions.GetNetworkPortFromAddress(ConParams, 80);
    }
    protected override bool OpenStream(CancellationToken cancellationToken) {
        string mediaPath = GetMediaPath();
        // A null path stops the open with a ConnectionException before any client is built.
        if (mediaPath == null) {
            throw new Basic.Exceptions.ConnectionException("Не удалось получить медиапуть {ECEE3950-32E4-4B8E-98EF-4F31E135F270}");
        }
        streamClient = new HttpStreamClient(this.HostAddress, this.Port, mediaPath, this.Credentials, ConnectionParametersExtensions.IsSecureConnectionEnabled(conParams), this.requestSettings, UsesIpv6);
        streamClient.Open();
        return true;
    }
    protected override void ClearSources() {
        // streamClient stays null until OpenStream runs and is not reset here;
        // HttpStreamClient.Close skips a stream it has already cleared.
        if (streamClient != null) {
            streamClient.Close();
        }
    }
}
