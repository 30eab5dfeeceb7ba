/*
 * Opens the HTTP video session for a camera stream. OpenStream reports progress 80, fetches a
 * stream token from the CameraConfigClient and builds the stream URL through the subclass's
 * BuildStreamUrl. It then opens an HttpStreamClient on the resolved address and port, taking the
 * secure-connection flag and IPv6 use from the connection settings. ClearSources closes that
 * session.
 */
using System.Threading;

using Gardalor.RealTimeFrameProviding;
using Gardalor.Config;
using Gardalor.Events;
using Gardalor.Frames;
using Gardalor.Frames.Video;

using Basic.Data;
using Basic.Utils;
using Basic.Exceptions;

abstract class DLinkStreamBase : CameraStreamBase
{
    #region Поля и свойства
    protected CameraConfigClient requestBuilder;

    protected HttpStreamClient _videoRequestHttpHeader;

    /// <summary>
    /// Receives the token from GetStreamPath and returns the request path for the video session.
    /// </summary>
    protected abstract string BuildStreamUrl(string userAgentToken);
    #endregion Поля и свойства

    #region Методы
    protected DLinkStreamBase(ConnectionParameters conParams, SubStreamParameters subParams)
        : base(conParams, subParams)
    {
        requestBuilder = new CameraConfigClient(conParams);
    }

    protected virtual string GetStreamPath()
    {
        return requestBuilder.FetchStreamInfo();
    }

    protected override bool OpenStream(CancellationToken cancelToken)
    {
        SetConnectionProgress(80);
        string tokenStr = GetStreamPath();
        // The address and port the video comes from: port 80 where the address names none, as DLink_DCS_7010L_Cam does.
        SetServerAndPort(80);
        auxiliaryText = BuildStreamUrl(tokenStr);
        _videoRequestHttpHeader = new HttpStreamClient(
            ipAddress,
            port,
            auxiliaryText,
            credentials,
            ConnectionHelper.IsSecureConnectionEnabled(conParams),
            (HttpRequestSettings)null,
            UsesIpv6);

        _videoRequestHttpHeader.Open();
        // Returns true whenever Open returns; a failure shows up only as an exception.
        return true;
    }

    protected override void ClearSources()
    {
        // Null-conditional, because ClearSources can run before OpenStream has made the
        // session.
        _videoRequestHttpHeader?.Close();
    }
    #endregion Методы
}
