/*
 * Polls the recorder's event log on a background thread for video-loss entries. It raises
 * VideoLost for each camera whose loss entry is newer than the last one seen. The constructor
 * starts the thread, and RunBody calls RunQuery repeatedly, calling RunRepetitiveAction on a
 * FramePacer between rounds. Polling stops when _isShuttingDown is set, either by Dispose or by a
 * reply containing 400. Each RunQuery sends an XML search covering QueryPeriod ago to five minutes
 * ahead. It parses the matches and keeps the latest loss start time per camera in
 * _lostGalmeTixtTimes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Gardalor.RealTimeFrameProviding;
using System.Xml.Linq;
using Basic.Exceptions;

[Obsolete("2.2, 01.10.2015 Заменен на AnalogCameraVideoLostCheckerWithIsapiStatus")]
class AnalogCameraVideoLostCheckerFromPsiaLog : IDisposable, IVideoLostNotifier
{
    #region Membres
    private readonly ConnectionParameters _conParams;
    private readonly HttpResponseReader _queryCountQueue = new HttpResponseReader();
    /// <summary>
    /// Latest video-loss start time per camera number; only a strictly newer entry raises another
    /// event. Only RunQuery, on the polling thread, reads or writes it.
    /// </summary>
    private readonly Dictionary<int, DateTime> _lostGalmeTixtTimes = new Dictionary<int, DateTime>();
    /// <summary>
    /// Used only after a failed query that was not a 400 reply, before the next attempt.
    /// </summary>
    private readonly FramePacer _errorQuerySendingIntervalCounter = new FramePacer(10000);
    /// <summary>
    /// Volatile because Dispose, on another thread, writes it while the polling loop reads it.
    /// </summary>
    private volatile bool _isShuttingDown;

    private Thread _thread;

    /// <summary>
    /// Also the Join timeout in Dispose before the thread is aborted.
    /// </summary>
    private const int ThreadShutdownTimeout = 1000; //Максимальное время, через которое обязательно выйдем из потока
    private const int QueryPeriod = 10000; //Через сколько мс переспросим новые данные. Чем чаще спрашиваем - 
    //тем раньше обнаружим потерю видеосигнала. С другой стороны - чаще спрашиваем
    //- выше шанс огрести ошибку
    private const int MaxTimeToDeliverOutOfOrderPackage = 10000;
    #endregion

    #region Properties
    public ConnectionParameters ConnectionParameters
    {
        get { return _conParams; }
    }
    #endregion
    #region Events
    public event EventHandler<VideoLostEventArgs> VideoLost; 
    #endregion


    public AnalogCameraVideoLostCheckerFromPsiaLog(ConnectionParameters conParams)
    {
        _conParams = conParams;
        RunQueryingThread();
    }

    private void RunQueryingThread()
    {
        _thread = ThreadFactory.CreateThread("AnalogCameraVideoLostCheckerFromPsiaLog " + _conParams.Address, RunBody);
        _thread.Start();
    }

    private void RunBody()
    {
        try
        {
            // The pacer uses ThreadShutdownTimeout, not QueryPeriod.
            var intervalCounter = new FramePacer(ThreadShutdownTimeout);

            while (!_isShuttingDown)
            {
                RunQuery();
                intervalCounter.RunRepetitiveAction();
            }

        }
        catch (Exception exp)
        {
            Logger.HandleException(exp, "Ошибка при проверке на наличие потери видеосигнала аналоговой камеры");
        }
    }

    private void OnVideoLost(int camNumber, bool isConnected)
    {
        // Copying the delegate before the null check means an unsubscribe between check and invoke
        // cannot cause a null call.
        var handler = VideoLost;
        if(handler == null)
            return;
        var eventArgs = new VideoLostEventArgs(camNumber, isConnected);
        handler.Invoke(this, eventArgs);
    }


    private void RunQuery()
    {
        var tid = Guid.NewGuid();

        // Example: at 12:00:00 the window runs from 11:59:50 to 12:05:00. Successive windows
        // overlap, so entries come back again, and the per-camera time check below drops them.
        var searchBodyString  = CreateQuerySearchBody(DateTime.Now.AddMilliseconds(-QueryPeriod), DateTime.Now.AddMinutes(5), tid);
        RequestSettings client = new RequestSettings(_conParams, "/PSIA/Custom/SelfExt/ContentMgmt/logSearch");

        var request = new RequestHeaders(searchBodyString);

        string searchResultString;
        try
        {
            searchResultString = CgiRequestExecutor.ExecuteQuery(_queryCountQueue, client, request);
        }
        catch (CgiCommandExecutorException exp)
        {
            Logger.HandleException(exp.InnerException, "Ошибка при выполнении запроса к журналу регистратора");

            // A 400 in the inner message ends polling for good; other errors wait on the error
            // pacer unless shutdown is already under way.
            if(exp.InnerException.Message.Contains("400"))
            {
                _isShuttingDown = true;
            }
            else
            {
                if (!_isShuttingDown)
                    _errorQuerySendingIntervalCounter.RunRepetitiveAction();
            }

            return;
        }

        XDocument doc = XDocument.Parse(searchResultString);
        // An empty document throws, which ends the polling thread through RunBody's catch.
        if(doc.Root == null)
            throw new ParsingException("Ошибка при чтении xml");
        var ns = doc.Root.GetDefaultNamespace();

        var matchItems = doc.Descendants(ns+"searchMatchItem");

        foreach (var searchMatchItem in matchItems)
        {
            // First() throws if an item lacks metaId or StartDateTime, which also ends the thread.
            string metaId = searchMatchItem.Descendants(ns + "metaId").First().Value;
            string startDateTimeString = searchMatchItem.Descendants(ns + "StartDateTime").First().Value;
            DateTime startDateTime = DateTime.Parse(startDateTimeString);

            //Потеря видеосигнала с камеры имеет метаид ВИДА
            //urn:log.veldedor.com/__rectnRlt/__chanel/_#{camnum}/videoLost/#{camnum}
            if(metaId.Contains("videoLost"))
            {
                // The camera number is taken from the last slash-separated segment; a non-numeric
                // segment throws.
                var metaIdParts = metaId.Split('/');

                //Номер камеры в ррасси совпадает с номером в ltv
                int camNum = Int32.Parse(metaIdParts.Last());

                // The first loss entry seen for a camera raises the event immediately.
                if(!_lostGalmeTixtTimes.ContainsKey(camNum))
                {
                    _lostGalmeTixtTimes.Add(camNum, startDateTime);
                    OnVideoLost(camNum, false);
                }
                else
                {
                    DateTime lastEventStartTime = _lostGalmeTixtTimes[camNum];

                    //Уславие startDateTime<=lastEventStartTime нужно, чтобы пропускать события с уже проверенной  границы
                    //или отстающие события - опросы возвращают не всю историю, а только события за последние N миллисекунд
                    //из-за этого события разбиваются на кусками, и порой между кусками возникает разрыв на несколько секунд.
                    //Здесь мы этот разрыв пытаемся отбросить
                    if(startDateTime<=lastEventStartTime)
                        continue;

                    _lostGalmeTixtTimes[camNum] = startDateTime;
                    OnVideoLost(camNum, false);
                }
            }
        }
    }

    private string CreateQuerySearchBody(DateTime from, DateTime to, Guid transactionId)
    {
        // Both times are converted to local time and then written with a literal Z suffix.
        var doc = new XDocument(new XElement("CMSearchDescription",
            new XElement("searchID", transactionId),
            new XElement("metaId", "log.veldedor.com/Exception"),
            new XElement("timeSpanList",
                new XElement("timeSpan",
                    new XElement("startTime", String.Format("{0:yyyy-MM-ddTHH:mm:ssZ}", from.ToLocalTime())),
                    new XElement("endTime", String.Format("{0:yyyy-MM-ddTHH:mm:ssZ}", to.ToLocalTime())))),
            new XElement("maxResults", 40)));

        return XmlTextWriter.AddNamespaceAndChangeEncoding(doc); 

    }

    /// <summary>
    /// Sets the flag, then waits up to ThreadShutdownTimeout for the loop to exit before aborting
    /// the thread.
    /// </summary>
    public void Dispose()
    {
        _isShuttingDown = true;
        if (!_thread.Join(ThreadShutdownTimeout))
            ThreadHelper.AbortThread(_thread);
    }
}
