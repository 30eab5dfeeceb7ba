using System;
using System.Threading;
using System.Collections.Generic;
using Newtonsoft.Json;
using Gardalor.Config;
using Gardalor.RealTimeFrameProviding;
using Gardalor.IpDevices.Storage.Archive;
using Basic.Utils.Threading;
using ArchiveStreamBase = ArchiveFrameSourceBase;
using PlayRtspRequest = RtspPlayRequest;

/// <summary>
/// Класс, получающих потоков из архива DivertSmartCloud
/// </summary>
internal class ArchivePlaybackStream4 : ArchiveStreamBase
	{
		private readonly ArchiveFragmentClient _fragmentClient;
		private readonly CgiWebClient _requestSender;
		// ID для запроса получения воспроизведения потока на роутере
		private string _playbackKey = string.Empty;

    /// <summary>
    /// Only normal speed is offered.
    /// </summary>
    public static readonly Double[] PlaybackSpeeds = new Double[1] { 1d };

    public ArchivePlaybackStream4(ConnectionParameters conParams, ArchiveSubStreamParameters archiveSubParams)
			: base(conParams, archiveSubParams)
		{
			_fragmentClient = new ArchiveFragmentClient(conParams);
			_requestSender = new CgiWebClient();
			// Recorded video from this recorder is taken as H.264.
			StreamOptions4.VideoFormat = VideoStreamFormats.H264;
		}

    /// <summary>
    /// Создание запроса воспроизведения архива
    /// </summary>
    /// <param name="settings"></param>
    /// <returns></returns>
    protected override RtspConnectionBase CreateTcpTransport(RtspStreamSettings settings)
    {
      return new PlayRtspRequest(settings, tcpClientFactory, ActualStartTime, ActualEndTime, "1.000", null, new ArchiveRangeSink(ActualStartTime, ActualStartTime));
    }

    /// <summary>
    /// Получить доступные фрагменты архива.
    /// </summary>
    /// <param name="startTime"></param>
    /// <returns></returns>
    protected override List<ArchiveFragment> GetArchiveFragments(DateTime startTime, DateTime endTime)
    {
      return _fragmentClient.QueryArchiveFragments(startTime, endTime);
    }

    /// <summary>
    /// Интервал для задержки при циклическом воспроизведении
    /// </summary>
    /// <returns></returns>
    protected override TimeSpan GetFrameDuration()
    {
      return TimeSpan.FromSeconds(2d);
    }

    /// <summary>
    /// Добавляет авторизацию перед отправкой кадра через Play Rtsp
    /// </summary>
    ///  /// <param name="cancellationToken"></param>
    /// <returns></returns>
    private Boolean RegisterPlaybackAuthority(CancellationToken cancellationToken)
    {
      if (cancellationToken.IsCancellationRequested)
      {
        return false;
      }
      using (new HashLock<string>(ConParams.Address))
      {
        // Провести авторизацию перед отправкой кадра через Rtsp, без этой авторизациии Play возвращает ошибку 551
        var path = "/datasearch/playback_authority_register";
        var response = HttpRequestExecutor.ExecuteGetRequest(_requestSender, conParams, path);
        var result = JsonConvert.DeserializeObject<AuthKeyResponse>(response);
        // A reply of "Error" in any letter case ends registration; any other code is taken as
        // success and its key is kept.
        if (result.Code.Equals("Error", StringComparison.InvariantCultureIgnoreCase))
        {
          return false;
        };
        _playbackKey = result.Key;
      }
      return true;
    }

    /// <summary>
    /// выполняет запросы инициализации воспроизведения
    /// </summary>
    /// <param name="cancellationToken"></param>
    protected override Boolean OpenStream(CancellationToken cancellationToken)
    {
      ReloadState();
      // If the HTTP playback_start call fails, the RTSP session is never opened.
      if (!RegisterPlaybackAuthority(cancellationToken) || RequestPlaybackStartFailed())
      {
        return false;
      }
      return RunBase(cancellationToken);
    }

    /// <summary>
    /// Выполняет запрос начала воспроизведения
    /// </summary>
    private Boolean RequestPlaybackStartFailed()
    {
      var path = "/datasearch/playback_start";
      // The key from registration ties this start to that authorization; PBtime gives the local
      // start time of the requested footage.
      var body = string.Format("KEY={0}&PBtime={1}", _playbackKey, GetPlaybackTimeString());
      var response = HttpRequestExecutor.ExecutePostRequest(_requestSender, conParams, path, body);
      var result = JsonConvert.DeserializeObject<AuthKeyResponse>(response);
      if (result.Code.Equals("Error", StringComparison.InvariantCultureIgnoreCase))
      {
        Logger.LogError(string.Format("Запрос {0} вернул ошибку {1}", path, result.Message));
        return true;
      };
      return false;
    }

    protected override void ClearSources()
    {
      // Nothing was registered, so there is neither a stop nor an unregister to send.
      if (_playbackKey == string.Empty)
      {
        base.ClearSources();
        return;
      }

      using (new HashLock<string>(ConParams.Address))
      {
        // Запрос прекращения воспроизведения
        var stopPath = "/datasearch/playback_stop";
        var stopResponse = HttpRequestExecutor.ExecutePostRequest(_requestSender, conParams, stopPath, string.Format("KEY={0}", _playbackKey));
        var stopResult = JsonConvert.DeserializeObject<AuthKeyResponse>(stopResponse);
        if (stopResult.Code.Equals("Error", StringComparison.InvariantCultureIgnoreCase))
        {
          Logger.LogError(string.Format("Playback stop запрос вернул ошибку: {0}", stopResult.Message));
        }

        // Отменить авторизацию
        var unregisterPath = "/datasearch/playback_authority_unregister";
        var unregisterResponse = HttpRequestExecutor.ExecutePostRequest(_requestSender, conParams, unregisterPath, string.Format("KEY={0}", _playbackKey));
        // The key is cleared before the reply is checked, so a failed unregister is not sent
        // again.
        _playbackKey = string.Empty;
        var unregisterResult = JsonConvert.DeserializeObject<AuthKeyResponse>(unregisterResponse);
        if (unregisterResult.Code.Equals("Error", StringComparison.InvariantCultureIgnoreCase))
        {
          Logger.LogError(string.Format("Playback unregister запрос вернул ошибку: {0}", unregisterResult.Message));
        }

      }
      base.ClearSources();
    }

    /// <summary>
    /// Задает адрес, к которому нужно обратиться для получения видеопотока, выполняющего запись с камеры, к которой подключен RTSP клиент.
    /// </summary>
    /// <returns></returns>
    protected override String GetMediaPath()
    {
      // Playback path is "/CH" plus the zero-based channel in two digits plus "MPB"; channel 1 gives /CH00MPB.
      return string.Format("/CH{0:D2}{1}", conParams.ChannelNum - 1, "MPB");
    }

    protected override String GetScale()
    {
      return "1.000";
    }

    protected override Int32 GetTcpPort()
    {
      return 554;
    }

    private String GetPlaybackTimeString()
    {
      var localStart = ActualStartTime.ToLocalTime();
      // Fields are not zero-padded: 5 March 2020 09:07:03 becomes 2020/3/5 9:7:3.
      var text = string.Format("{0}/{1}/{2} {3}:{4}:{5}", localStart.Year, localStart.Month, localStart.Day, localStart.Hour, localStart.Minute, localStart.Second);
      return text;
    }
  }
