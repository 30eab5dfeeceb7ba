/*
 * Talks HTTP to the push notification service. SendMessages posts XML built by
 * PushRequestXmlBuilder to the send endpoint for the device's platform. GetInactiveDevices fetches
 * that platform's inactive-device list as a raw string. Both methods pick the platform path
 * segment through DecorateQueryParamsWithSpecificPlatform and use the same 15-second timeout. Both
 * log and swallow every exception instead of throwing.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using Gardalor.MobilePush;

public class MobilePushHttpClient
{
  private const string RequestRootUrl = "http://notify.example/send/";
  private const string InactiveDeviceUrl = "http://notify.example/inactivedevices/";
  /// <summary>
  /// Milliseconds, applied to HttpWebRequest.Timeout for both requests.
  /// </summary>
  private const int Timeout = 15000;

  public void SendMessages(MobilePushDeviceInfo deviceInfo, IEnumerable<MobilePushMessage> messages, string url)
  {
    try
    {
      var requestUrl = RequestRootUrl;
      requestUrl = DecorateQueryParamsWithSpecificPlatform(deviceInfo.MobileOs, requestUrl);

      var requestData = new PushRequestXmlBuilder(url, deviceInfo, messages).ToXml();
      // Empty XML means nothing to send, so no request is made and nothing is logged.
      if (string.IsNullOrEmpty(requestData))
      {
        return;
      }
      
      var request = (HttpWebRequest) WebRequest.Create(new Uri(requestUrl));
      request.Method = "POST";
      request.ContentType = "application/xml";
      request.Timeout = Timeout;
      request.Accept = "application/xml";

      var bytes = Encoding.UTF8.GetBytes(requestData);
      // ContentLength is the UTF-8 byte count, not the string length, because non-ASCII characters
      // take several bytes.
      request.ContentLength = bytes.Length;
      using (var dataStream = request.GetRequestStream())
      {
        dataStream.Write(bytes, 0, bytes.Length);
        dataStream.Close();
      }

      // The response body is ignored; an HTTP error status makes GetResponse throw, which lands in
      // the catch below.
      request.GetResponse().Close();
      LoggerFactory.GetLogger("MobilePush").LogInfo(
        $"{messages.Count()} уведомлений отправлено на устройство с идентификатором: {deviceInfo.Token}");
    }
    catch (Exception ex)
    {
      LoggerFactory.GetLogger("MobilePush").LogException(ex, "can't send mobile push");
    }
  }

  public string GetInactiveDevices(MobilePushOs mobileOs)
  {
    try
    {
      var request = (HttpWebRequest) WebRequest.Create(new Uri(GetInactiveDevicesUrl(mobileOs)));

      request.Method = "GET";
      request.Timeout = Timeout;

      using (var response = request.GetResponse() as HttpWebResponse)
      {
        // An empty string is returned here, after any exception, and for an empty body alike.
        if (response == null)
          return string.Empty;

        var reader = new StreamReader(response.GetResponseStream());
        return reader.ReadToEnd();
      }
    }
    catch (Exception ex)
    {
      LoggerFactory.GetLogger("MobilePush").LogException(ex, "can't get inactive devices");
    }

    return string.Empty;
  }


  private static string GetInactiveDevicesUrl(MobilePushOs mobileOs)
  {
    var url = InactiveDeviceUrl;
    url = DecorateQueryParamsWithSpecificPlatform(mobileOs, url);
    // For example, AppleDebug yields .../inactivedevices/ios?ostype=debug&brand= followed by the
    // fixed brand string, while Apple and Android get ostype=release.
    url = DecorateQueryParamsWithSpecificBrand(url, "Macroscop",
      mobileOs == MobilePushOs.AppleDebug ? "debug" : "release");
    return url;
  }

  private static string DecorateQueryParamsWithSpecificPlatform(MobilePushOs mobileOs, string url)
  {
    switch (mobileOs)
    {
      case MobilePushOs.Apple:
      case MobilePushOs.AppleDebug:
        url += "ios";
        break;
      case MobilePushOs.Android:
        url += "android";
        break;
    }

    return url;
  }

  private static string DecorateQueryParamsWithSpecificBrand(string url, string brand, string ostype)
  {
    // Values are inserted without URL encoding, so they must already be query-safe.
    return string.Format("{0}?ostype={1}&brand={2}", url, ostype, brand);
  }
}
