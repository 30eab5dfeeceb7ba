/*
 * Builds the HTTP address of an H.264 stream or a single-frame snapshot from connection and
 * substream parameters, and can send a resolution change to the camera. The constructor splits the
 * address into host and port, picks the path by stream type, adds an audio flag when sound is on,
 * then joins the query from BuildQuery and stores the full URL in ContentBase. SetCameraSettings
 * is static and needs no instance; it sends a request only when the camera's own resolution
 * setting is off.
 */
using System;
using System.Collections.Specialized;
using System.Net;
using Gardalor;
using Gardalor.RealTimeFrameProviding;
using Basic.Utils.Network;

/// <summary>
/// Выполняет подключение по HTTP к камере MideDor и получает видеопоток.
/// </summary>
public class H264HttpStream : StreamCameraBase2
{
    /// <summary>
    /// Задает параметры запроса потока трансляции от наблюдательной камеры MideDor.
    /// </summary>
    /// <returns>Часть строки запроса.</returns>
    private string BuildQuery()
    {
        // A speed entry is added only when the camera's own frame-rate setting is not used;
        // otherwise the collection stays empty.
        NameValueCollection querayParams = new NameValueCollection();

        if (!this.subParams.IsUsingCamFrameRateSetting)
            querayParams.Add("speed", this.subParams.LiveFrameRate.ToString());

        string query_ = QueryStringBuilder.ToQueryString(querayParams);
        // A null result becomes an empty string, so the constructor can call StartsWith on it
        // without a null check.
        if (string.IsNullOrEmpty(query_))
            query_ = "";

        return query_;
    }

    /// <summary>
    /// Инициализирует новый экземпляр класса <see cref="H264HttpStream"/>.
    /// </summary>
    /// <param name="conParams">Параметры подключения.</param>
    /// <param name="subParams">Параметры потока трансляции.</param>
    public H264HttpStream(ConnectionParameters conParams, SubStreamParameters subParams)
        : base(conParams, subParams)
    {
        // If no separate IP part is found, the whole address is used as host; a missing port falls
        // back to "80", and int.Parse throws on a non-numeric port part.
        this.Host = NetworkAddressHelper.TakeAdress(conParams.Address, AddressPart.IpOnly, conParams.Address);
        this.Port = int.Parse(NetworkAddressHelper.TakeAdress(conParams.Address, AddressPart.PortOnly, "80"));

        // For any other stream type Path keeps its earlier value, which the null check below
        // allows for.
        if (subParams.StreamType == StreamTypes.Video)
            this.Path = this.GetStreamPath();
        else if (subParams.StreamType == StreamTypes.Frame)
            this.Path = this.GetSnapshotPath();

        // The audio flag goes straight onto the path as its first query parameter, so a later
        // query must be joined with '&' instead of '?'.
        if (conParams.IsSoundOn)
            this.Path += "?audioin=on";

        string query = this.BuildQuery();
        // Example: path "/h264?audioin=on" and query "?speed=5" turn the query into "&speed=5",
        // giving "/h264?audioin=on&speed=5".
        if (this.Path != null && this.Path.Contains("?") && query.StartsWith("?"))
            query = "&" + query.Substring(1);
        this.ContentBase = string.Format("http://{0}:{1}{2}{3}", this.Host, this.Port, this.Path, query);
    }

    protected override string GetStreamPath()
    {
        return "/h264";
    }

    protected override string GetSnapshotPath()
    {
        return "/image2";
    }

    /// <summary>
    /// Меняет состояние потока в соответствии с переданными параметрами.
    /// </summary>
    /// <param name="conParams">Параметры подключения.</param>
    /// <param name="subParams">Параметры потока камеры.</param>
    public static void SetCameraSettings(ConnectionParameters conParams, SubStreamParameters subParams)
    {
        NetworkCredential netcr = new NetworkCredential(conParams.Login, conParams.Password);

        string host = NetworkAddressHelper.TakeAdress(conParams.Address, AddressPart.IpOnly, conParams.Address);
        int port = int.Parse(NetworkAddressHelper.TakeAdress(conParams.Address, AddressPart.PortOnly, "80"));
        string stringResponse;

        // Only the text before the first 'x' is sent, so "640x480" gives imagesize=640,1; with no
        // 'x' IndexOf returns -1 and Substring throws.
        if (!subParams.IsUsingCamResolutionSetting)
        {
            string parameter = ResolutionFormatter.ConvertToStringText(subParams.VideoResolution);
            parameter = parameter.Substring(0, parameter.IndexOf("x"));
            // The URL uses the raw address from the parameters, so a port given there is kept as
            // is.
            stringResponse = HttpHelper3.MakeCameraCgiRequest(netcr, string.Format("http://{0}/command/camera.cgi?imagesize={1},1",conParams.Address, parameter));
            Logger.StatusMessage("Смена разрешения." + Environment.NewLine + "Запрос: " + string.Format("http://{0}/command/camera.cgi?imagesize={1},1", conParams.Address, parameter) + Environment.NewLine + "Ответ: " + stringResponse);
        }
    }

}
