/*
 * Runs the RTSP handshake over a plain TCP connection: it opens the socket, writes each request to
 * the network stream, reads back a response, and builds and checks the DESCRIBE, two SETUP, PLAY
 * and TEARDOWN messages. The tcpClient field is shared by every call. OpenConnection creates it,
 * SendRequest and ReceiveResponse return false or null while it is missing, and Stop closes and
 * clears it. Every request takes its CSeq from RetryCount and a Basic authorization value built
 * from cameraAddress and cameraPath, and every parse override accepts only a 200 status.
 */
using System;
using System.Net;
using System.Net.Sockets;
using MideDor.DevCon.ZalraRex.Basic.RTP.Core;
using RtspClientBase = RTSPScheme;

/// <summary>
/// Базовый класс для реализации вызовов протокола RTSP/TCP.
/// </summary>
public abstract class RtspTcpCameraBase : RtspClientBase
{
  /// <summary>
  /// TCP-клиент для обмена данными.
  /// </summary>
  protected System.Net.Sockets.TcpClient tcpClient;

  /// <summary>
  /// Конструктор.
  /// </summary>
  public RtspTcpCameraBase
    (string login, string loginPassword, RtspStreamType streamType, string cameraHost, int cameraPort, string cameraUrlPath, bool useTcpClient, bool useKeepAlive)
    : base(login, loginPassword, streamType, cameraHost, cameraPort, cameraUrlPath, useTcpClient, useKeepAlive)
  {
  }

  #region Interface implementation.

  /// <summary>
  /// Закрыть соединение.
  /// </summary>
  public override bool Stop()
  {
    // The base shutdown runs before the socket is closed. Its result is returned unless closing
    // here throws, in which case false is returned whatever the base reported.
    bool baseResult = base.Stop();

    try
    {
      if (tcpClient != null)
      {
        tcpClient.SendTimeout = 1;
        tcpClient.ReceiveTimeout = 1;
        tcpClient.Close();
        // Clearing the field makes later SendRequest and ReceiveResponse calls return false and
        // null, and lets OpenConnection start fresh.
        tcpClient = null;
      }
    }
    catch(Exception ex)
    {
      Logger.LogError2(ex, "");
      return false;
    }

    return baseResult;
  }

  /// <summary>
  /// Установить TCP-соединение с камерой.
  /// </summary>
  /// <returns></returns>
  protected override bool OpenConnection()
  {
    try
    {
      // A client left from an earlier attempt is closed before the new one is assigned.
      if (tcpClient != null)
      {
        tcpClient.Close();
        tcpClient = null;
      }

      tcpClient = SocketFactory.CreateClient(useTcp, keepAlive);
      // Connects to the host held in userName on Port. ControlUrl is then rebuilt from the same
      // two fields with password appended as the path, replacing the URL that the derived
      // constructors set.
      tcpClient.Connect(userName, Port);

      sessionState.ControlUrl = 
        string.Format("rtsp://{0}:{1}{2}", userName, Port, password);

      return true;
    }
    catch(Exception ex)
    {
      // On failure the half-made client is closed and cleared, so later send and receive calls see
      // no client rather than an unconnected one.
      if (tcpClient != null)
      {
        tcpClient.Close();
        tcpClient = null;
      }
      Logger.Log(string.Format("Неудачное установление соединения с камерой.\n{0}", ex.ToString()));
      return false;
    }
  }

  /// <summary>
  /// Отправить информацию устройству.
  /// </summary>
  protected override bool SendRequest(string request, RtspCommandType commandType)
  {
    try
    {
      if (tcpClient != null && tcpClient.GetStream() != null)
      {
        // GetStream throws when the client is not connected; that exception, like any from the
        // write, is logged here and turned into false.
        return RtspClientBase.WriteRequest
          (tcpClient.GetStream(), request, commandType);
      }
      else return false;
    }
    catch(Exception ex)
    {
      Logger.LogError2(ex, "Ошибка при посылке данных камере по протоколу RTSP при установлении соединения.");
      return false;
    }
  }

  /// <summary>
  /// Получить данные с устройства.
  /// </summary>
  protected override string ReceiveResponse(int readTimeout, RtspCommandType commandType)
  {
    try
    {
      if (tcpClient != null && tcpClient.GetStream() != null)
      {
        // The response is read up to HeaderTerminator within readTimeout; a missing client or any
        // exception yields null, so null stands for failure.
        return RtspClientBase.ReadResponse
          (tcpClient.GetStream(), HeaderTerminator, readTimeout, commandType);
      }
      else return null;
    }
    catch(Exception ex)
    {
      Logger.LogError2(ex, "Ошибка при чтении данных с камеры по протоколу RTSP при установлении соединения.");
      return null;
    }
  }

  #endregion

  #region Implementation of virtuals.

  /// <summary>
  /// Создать строку запроса DESCRIBE для RTSP.
  /// </summary>
  protected override string BuildDescribeRequest()
  {
    // RetryCount is post-incremented, so it serves as the CSeq and advances once per built
    // request: if it is 3 here, this DESCRIBE carries CSeq 3 and the next request carries 4. The
    // trailing blank CRLF ends the header block.
    string commandData =
      string.Format
        (
          "DESCRIBE {0} RTSP/1.0\r\n" +
          "CSeq: {1}\r\n" +
          "User-Agent: {2}\r\n" +
          "Authorization: Basic {3}\r\n" +
          "Accept: application/sdp\r\n" + "\r\n",
          sessionState.ControlUrl,
          RetryCount++,
          ClientInfo.UserAgent,
          BitConverterHelper.ToBase64Ascii(string.Format("{0}:{1}", cameraAddress, cameraPath))
        );

    return commandData;
  }

  /// <summary>
  /// Обработать ответ на запрос DESCRIBE.
  /// </summary>
  protected override bool ParseDescribeResponse(string response)
  {
    // The value after the RTSP/1.0 marker, delimited by spaces, is taken as the status code, so a
    // status line RTSP/1.0 200 OK passes. An empty value returns false, and a non-numeric one
    // makes Convert.ToInt32 throw out of this method.
    string resultValue = TextParser.GetFieldValue
      (response, "RTSP/1.0", new char[] { ' ' }, new char[] { ' ' });
    if (resultValue == string.Empty || Convert.ToInt32(resultValue) != 200)
      return false;

    return true;
  }

  /// <summary>
  /// Создать строку запроса SETUP для RTSP.
  /// </summary>
  protected override string BuildSetupVideoRequest()
  {
    // The video track id is appended to ControlUrl after a slash. This first SETUP sends no
    // Session header, while the later requests carry the SessionId held in sessionState.
    string commandData =
      string.Format
        (
          "SETUP {0}/{4} RTSP/1.0\r\n" +
          "CSeq: {1}\r\n" +
          "User-Agent: {2}\r\n" +
          "Authorization: Basic {3}\r\n" +
          "Transport: RTP/AVP/TCP;unicast\r\n" + "\r\n",

          sessionState.ControlUrl,
          RetryCount++,
          ClientInfo.UserAgent,
          BitConverterHelper.ToBase64Ascii(string.Format("{0}:{1}", cameraAddress, cameraPath)),
          sessionState.VideoTrackId
        );

    return commandData;
  }

  /// <summary>
  /// Обработать ответ команды SETUP для RTSP.
  /// </summary>
  protected override bool ParseSetupVideoResponse(string response)
  {
    string resultValue = TextParser.GetFieldValue
      (response, "RTSP/1.0", new char[] { ' ' }, new char[] { ' ' });
    if (resultValue == string.Empty || Convert.ToInt32(resultValue) != 200)
      return false;

    return true;
  }

  /// <summary>
  /// Создать строку запроса SETUP для RTSP с дополнительной строкой в запросе.
  /// По сути - вторичный SETUP.
  /// </summary>
  protected override string BuildSetupAudioRequest()
  {
    int indexOfRequestString = password.IndexOf("?");
    string lastValue = string.Empty;
    if (indexOfRequestString == -1)
      lastValue = password;
    else
      lastValue = password.Substring(0, indexOfRequestString);

    // Unlike the video SETUP, this URL is built from userName, Port and the trimmed path rather
    // than from ControlUrl.
    string commandData =
      string.Format
        (
          "SETUP rtsp://{0}{1}/{2} RTSP/1.0\r\n" +
          "CSeq: {3}\r\n" +
          "Session: {4}\r\n" +
          "User-Agent: {5}\r\n" +
          "Authorization: Basic {6}\r\n" +
          "Transport: RTP/AVP/TCP;unicast\r\n" + "\r\n",
          string.Format("{0}:{1}", userName, Port),
          lastValue,
          sessionState.AudioTrackId,
          RetryCount++,
          sessionState.SessionId,
          ClientInfo.UserAgent,
          BitConverterHelper.ToBase64Ascii(string.Format("{0}:{1}", cameraAddress, cameraPath))
        );

    return commandData;
  }

  /// <summary>
  /// Обработать ответ для команды SETUP для RTSP с дополнительной строкой в запросе.
  /// По сути - вторичный SETUP.
  /// </summary>
  protected override bool ParseSetupAudioResponse(string response)
  {
    string resultValue = TextParser.GetFieldValue
      (response, "RTSP/1.0", new char[] { ' ' }, new char[] { ' ' });
    if (resultValue == string.Empty || Convert.ToInt32(resultValue) != 200)
      return false;

    return true;
  }

  /// <summary>
  /// Создать строку запроса PLAY для RTSP.
  /// </summary>
  protected override string BuildPlayRequest()
  {
    string commandData =
      string.Format
        (
          "PLAY {0} RTSP/1.0\r\n" +
          "CSeq: {1}\r\n" +
          "User-Agent: {2}\r\n" +
          "Authorization: Basic {3}\r\n" +
          "Session: {4}\r\n" + "\r\n",
          sessionState.ControlUrl,
          RetryCount++,
          ClientInfo.UserAgent,
          BitConverterHelper.ToBase64Ascii(string.Format("{0}:{1}", cameraAddress, cameraPath)),
          sessionState.SessionId
        );

    return commandData;
  }

  /// <summary>
  /// Обработать ответ команды PLAY для RTSP.
  /// </summary>
  protected override bool ParsePlayResponse(string response)
  {
    string resultValue = TextParser.GetFieldValue
      (response, "RTSP/1.0", new char[] { ' ' }, new char[] { ' ' });
    if (resultValue == string.Empty || Convert.ToInt32(resultValue) != 200)
      return false;

    return true;
  }

  /// <summary>
  /// Создать строку запроса TEARDOWN для RTSP.
  /// </summary>
  protected override string BuildTeardownRequest()
  {
    string commandData =
      string.Format
        (
          "TEARDOWN {0} RTSP/1.0\r\n" +
          "CSeq: {1}\r\n" +
          "User-Agent: {2}\r\n" +
          "Authorization: Basic {3}\r\n" +
          "Session: {4}\r\n" + "\r\n",
          sessionState.ControlUrl,
          RetryCount++,
          ClientInfo.UserAgent,
          BitConverterHelper.ToBase64Ascii(string.Format("{0}:{1}", cameraAddress, cameraPath)),
          sessionState.SessionId
        );

    return commandData;
  }

  /// <summary>
  /// Обработать ответ команды TEARDOWN для RTSP.
  /// </summary>
  protected override bool ParseTeardownResponse(string response)
  {
    string resultValue = TextParser.GetFieldValue
      (response, "RTSP/1.0", new char[] { ' ' }, new char[] { ' ' });
    if (resultValue == string.Empty || Convert.ToInt32(resultValue) != 200)
      return false;

    return true;
  }

  #endregion
}
