using System;
using System.Net;
using System.Text.RegularExpressions;

using Gardalor.IpDevices;
using Gardalor.RealTimeFrameProviding;

/// <summary>
/// Объект для получения дополнительной информации о возможностях камеры
/// </summary>
public class AxisFirmwareVersionRequest : AsyncVersionRequestBase
{
    /// <summary>
    /// Конструктор
    /// </summary>
    /// <param name="connectionParameters">Параметры соединения</param>
    public AxisFirmwareVersionRequest(ConnectionParameters connectionParameters)
        : base(connectionParameters)
    { }

    /// <summary>
    /// Начинает получение информации об устройстве
    /// </summary>
    /// <param name="callback">Делегат для осуществления асинхронного вызова</param>
    /// <param name="state">Объект состояния, который содержит полезную информацию для метода процесса обработки вызовов</param>
    /// <returns>Объект асинхронного состояния</returns>
    public override IAsyncResult BeginGetFirmwareVersion(AsyncCallback callback,
        object state)
    {
        // The request has a 15000 timeout. Credentials are attached only when present.
        HttpWebRequest req = HttpRequestFactory.CreateHttpRequest(string.Format("http://{0}/axis-cgi/admin/param.cgi?action=list&group=Properties.Firmware.Version",
                                                                           ConnectionParameters.Address), 15000, ConnectionParameters.IsIpv6Enabled);

        if (Credentials != null)
        {
            // With PreAuthenticate set, credentials go with the request instead of waiting for a
            // challenge.
            req.PreAuthenticate = true;
            req.Credentials = (ICredentials)Credentials;
        }

        IAsyncResult ias = WebRequestAsyncHelper.WebAsyncInvoke(req, null, callback, state);

        return ias;
    }

    /// <summary>
    /// Завершает получение информации об устройстве
    /// </summary>
    /// <param name="ar">Объект состояния, содержащий всю информацию, необходимую для завершения операции</param>
    /// <returns>Возможности устройства</returns>
    public override DeviceCapabilities EndGetFirmwareVersion(IAsyncResult ar)
    {
        string response = WebRequestAsyncHelper.WebAsyncInvokeResult(ar);

        // Takes everything after the first "=" up to the end of that line. If there is no "=", an
        // empty version string results.
        string versionPatt = Regex.Match(response, @"=(?<value>.+)").Groups["value"].Value;

        return new DeviceCapabilities(versionPatt);
    }
}
