using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Xml.Linq;
using Gardalor.IpDevices.Events;
using Gardalor.Licensing2;
using Gardalor.RealTimeFrameProviding;
using Gardalor.Streams;
using Basic;
using Basic.Exceptions;
using Basic.Protocols.RtspRtp.Rtsp;
using Basic.Utils;
using BackoffTimer = DelayMaker; // the built timer of that work: waits out the interval (InsertDelay)

/// <summary>
/// Обнаружение потери видеосигнала аналоговой камеры на основании данных из журнала регистратора
/// </summary>
[Obsolete("2.2, 01.10.2015 Заменен на AnalogCameraVideoLostCheckerWithIsapiStatus", false)]
class AnalogCameraVideoLostCheckerFromPsiaLog : IDisposable, IAnalogStatusChecker
{
    private readonly ConnectionParameters _conParams;
    private volatile bool _disposed;
    private Thread _thread;
    private const int UpdatingIntervalMilliseconds = 1000;
    private const int MessageLiveTimeInMilliseconds = 10000;
    private const int NoConnectionTimeoutInMilliseconds = MessageLiveTimeInMilliseconds;

    private readonly HttpRequester _executor = new HttpRequester();

    
    /// <summary>
    /// Устанавливает для Dictionary (номер канала)-(время получения последнего состояния VideoLost)
    /// соответствие между номером канала и временем получения последнего состояния VideoLost.
    /// Каждое состояние VideoLost -- не видео сигнала начиная с этого момента.
    /// </summary>
    private readonly Dictionary<Int32, DateTime> _channelVideoListStates = new Dictionary<int, DateTime>();
    /// <summary>
    /// Used only to pause after a failed log request, so an unreachable recorder is polled at most
    /// once per 10 s instead of every second.
    /// </summary>
    private readonly BackoffTimer _noConnectionTimeoutInMilliseconds = new BackoffTimer(NoConnectionTimeoutInMilliseconds);
    
    public event EventHandler<ChannelConnectionEventArgs> StatusChanged;

    /// <summary>
    /// The polling thread starts in the constructor, so StatusChanged handlers attached later can
    /// miss the first events; Dispose must be called to stop it.
    /// </summary>
    public AnalogCameraVideoLostCheckerFromPsiaLog(ConnectionParameters conParams)
    {
        _conParams = conParams;
        Start();
    }


    private void Start()
    {
        _thread = ThreadFactory.Create("AnalogCameraVideoLostCheckerFromPsiaLog " + _conParams.Address,
                                  UpdateVideoLostList);
        _thread.Start();
    }

    /// <summary>
    /// Работает в собственном потоке. Обновляет список потери видеосигнала аналоговых камер.
    /// </summary>
    private void UpdateVideoLostList()
    {
        // Any exception, including a malformed reply or an exception thrown by a handler, ends the
        // loop for good; it is logged and the thread exits.
        try
        {
            var timer = new BackoffTimer(UpdatingIntervalMilliseconds);
            // BackoffTimer.Wait keeps at least UpdatingIntervalMilliseconds (1000 ms) between
            // requests.
            while (!_disposed)
            {
                UpdateVideoLostListInternal();
                timer.InsertDelay();
            }
        }
        catch (Exception ex)
        {
            Logger.WriteExceptionInfo(ex, "Ошибка при проверке на наличие потери видеосигнала аналоговой камеры");
        }
    }


    private void SetAnalogCameraIsAlive(int channelNumber, bool isAlive)
    {
        // Copied to a local so that a handler unsubscribing from another thread cannot null the
        // field between the check and the call.
        var handler = StatusChanged;
        if (handler == null)
            return;

        var args = new ChannelConnectionEventArgs(channelNumber, isAlive);

        handler.Invoke(this, args);
    }

    /// <summary>
    /// Проверяем есть ли потеря видеосистемы. Делаем Post запрос на сервер с отображением последнего состояния,
    /// разбираем его
    /// </summary>
    private void UpdateVideoLostListInternal()
    {
        // A fresh searchID per request, so the recorder treats each poll as a new search.
        var guid = Guid.NewGuid();

        // Searches the last 10 s (MessageLiveTimeInMilliseconds) up to 5 minutes ahead, so a
        // recorder clock running ahead of this host still matches.
        string requestString = GetRequestString(DateTime.Now.AddMilliseconds(-MessageLiveTimeInMilliseconds),
                                                DateTime.Now.AddMinutes(5), guid
                                                );

        var params1 = new RequestSettings(_conParams, "/PSIA/Custom/SelfExt/ContentMgmt/logSearch");
        var params2 = new RequestBody(requestString);

        string commandOutput;
        try
        {
            // Выполнение команды, результат - просто строка xml в Body
            commandOutput = CameraCommandSender.ExecutePost(_executor, params1, params2);
        }
        catch (CgiCommandExecutorException ex)
        {
            Logger.WriteExceptionInfo(ex.InnerException, "Ошибка при выполнении запроса к журналу регистратора");

            // Если ошибка 400 - прекратим дальнейшие попытки, видимо, 
            // такие регистраторы не способны обработать POST-запросы

            if (ex.InnerException.Message.Contains("400"))
                _disposed = true;
            //Иначе ждем когда вылетит таймаут
            else if (!_disposed)
                _noConnectionTimeoutInMilliseconds.InsertDelay();
            // Nothing is parsed after a failed request, so known channel states stay as they were.
            return;
        }

        // В ответ приходит xml, разбираем его: 
        var doc = XDocument.Parse(commandOutput);
        if (doc.Root == null)
            throw new ParsingException("Ошибка при чтении xml");

        var defaultNamespace = doc.Root.GetDefaultNamespace();
        // Names are qualified with the root's default namespace; without it Descendants finds
        // nothing when the reply declares xmlns.
        var descendants = doc.Descendants(defaultNamespace + "searchMatchItem");
        foreach (var item in descendants)
        {
            // First() throws if an item lacks metaId or StartDateTime, which ends the polling
            // thread.
            string metaIdString = item.Descendants(defaultNamespace + "metaId").First().Value;
            string startDateTimeString = item.Descendants(defaultNamespace + "StartDateTime").First().Value;

            //Разбираем следующее сообщение с видеосигналом (отсутствия сигнала):
            // <searchMatchItem>
            // <channelID>1</channelID>
            // <StartDateTime>2014-05-29T11:31:39Z</StartDateTime>
            // <metaId>log.veldedor.com/Exception/videoLost/4</metaId>
            // </searchMatchItem>
            DateTime eventDateTime = DateTime.Parse(startDateTimeString);

            if (metaIdString.Contains("videoLost"))
            {
                string[] metaIdStringSplitByDash = metaIdString.Split(new[] {'/'});
                // The channel is the last '/' segment of metaId, e.g.
                // "log.veldedor.com/Exception/videoLost/4" gives 4.
                int channelNumber = int.Parse(metaIdStringSplitByDash.Last());
                DateTime previousVideoLostTime;
                // Only lost events are raised here; this class never reports a channel as
                // connected again.
                if (!_channelVideoListStates.TryGetValue(channelNumber, out previousVideoLostTime))
                {
                    _channelVideoListStates.Add(channelNumber, eventDateTime);
                    SetAnalogCameraIsAlive(channelNumber, false);
                }
                else
                {
                    //вернули event только если сообщение свежее того, что в Dictionary (новее, чем раньше)
                    if (eventDateTime > previousVideoLostTime)
                    {
                        _channelVideoListStates[channelNumber] = eventDateTime;
                        SetAnalogCameraIsAlive(channelNumber, false);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Вернет строку с xml, которую нужно будет отослать серверу
    /// </summary>
    /// <param name="startTimeOnDevice">Начало диапазона для поиска</param>
    /// <param name="endTimeOnDevice">Конец диапазона для поиска</param>
    /// <param name="guid">ID запроса</param>
    private string GetRequestString(DateTime startTimeOnDevice, DateTime endTimeOnDevice, Guid guid)
    {
        var document1 = new XDocument(
            new XElement("CMSearchDescription",
                         new XElement("searchID", guid),
                         new XElement("metaId", "log.veldedor.com/Exception"),
                         new XElement("timeSpanList",
                                      new XElement("timeSpan",
                                                   new XElement("startTime",
                                                                string.Format("{0:yyyy-MM-ddTHH:mm:ssZ}",
                                                                              startTimeOnDevice.ToLocalTime())),
                                                   new XElement("endTime",
                                                                string.Format("{0:yyyy-MM-ddTHH:mm:ssZ}",
                                                                              endTimeOnDevice.ToLocalTime()))
                                          )
                          ),
                         new XElement("maxResults", 40)
                )
            );
        // Times are sent as local time with a literal "Z" suffix and whole seconds only.
        return document1.ToXmlString();
    }

    public void Dispose()
    {
        _disposed = true;
        // Waits up to 1 s for the loop to notice _disposed, then kills the thread.
        if (!_thread.Join(UpdatingIntervalMilliseconds))
            _thread.StopThread();
    }
}
