using System.Threading;

using Gardalor.RealTimeFrameProviding;
using Gardalor.Config;
using Gardalor.Events;
using Gardalor.EventFraming;
using Gardalor.Frames;
using Gardalor.Frames.Video;

using Basic.Caching;
using Basic.Data;
using Basic.Http;
using Basic.Utils;
using Basic.Exceptions;

/// <summary>
/// Opens the HTTP session for the video stream. Derived classes supply the stream URL.
/// </summary>
abstract class DLinkStreamBase : FrameProviderBase7
{
    #region Поля и свойства
    protected CameraConfigClient requestBuilder;

    protected AlarmSession _videoRequestHttpHeader;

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

    protected override bool PrepareConnection(CancellationToken cancelToken)
    {
        // Reports 80% connection progress before the stream path request, which may block.
        SetConnectionProgress(80);
        // The stream path comes back from the camera and is passed to BuildStreamUrl as its
        // argument.
        string tokenStr = GetStreamPath();
        Path2 = BuildStreamUrl(tokenStr);
        _videoRequestHttpHeader = new AlarmSession(
            host,
            port,
            Path2,
            Credentials2,
            ConnectionHelper.IsSecureConnectionEnabled(conParams),
            (ArecontAuthOptions)null,
            GetHttpTimeout());

        // The session is open by the time CreateProvider reads its stream and address.
        _videoRequestHttpHeader.Open();
        return true;
    }

    protected override void Disconnect()
    {
        // Null-conditional, because Disconnect can run before PrepareConnection has made the
        // session.
        _videoRequestHttpHeader?.Close();
    }
    #endregion Методы
}
