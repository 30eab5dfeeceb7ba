/*
 * Base class for a camera connection that runs on its own thread and publishes raw frames and
 * device events to subscribers. Start creates a thread that waits for the system to start and then
 * hands this instance to the frame reader held in StateMachine. The reader uses the IFrameSource
 * members, which map to TryConnect, ReceiveFramesSafely, ReleaseConnection and the connect and
 * disconnect notifications. Subclasses implement TryOpenConnection, ReceiveFrames and
 * CloseConnection, and they feed data back through PushFrame, PushLiveFrame and the Raise helpers.
 * ActiveStreams is shared state: it records which kinds of data arrived since the last disconnect,
 * and ReportNoDataConnection reports it and then clears it.
 */
using Gardalor;
using Gardalor.Config;
using Gardalor.Frames;
using Gardalor.Frames.Sound;
using Gardalor.IpDevices;
using Gardalor.IpDevices.Events;
using Gardalor.IpDevices.Exceptions;
using Gardalor.RealTimeFrameProviding;
using Basic.Exceptions;
using Basic.Utils.Network;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using System.Web;
using System.Windows;

public abstract class CameraStreamBase : IDisposable, IFrameSource
{
    /// <summary>
    /// The constructor chooses the reader: FrameReaderBase for live streams and ArchiveFrameReader
    /// for archives. UseDelayedFrameReader replaces it, and RunCameraThread reads this field only
    /// when it reaches Run, so a replacement must be made before that point.
    /// </summary>
    protected IFrameReader StateMachine;
    protected IBytesMemoryManager MemoryManager;
    protected ITcpClientFactory TcpFactory;
    /// <summary>
    /// Only the archive constructor sets this to true. It makes Stop wait synchronously and makes
    /// both stream-type getters return the Raw kinds.
    /// </summary>
    protected readonly bool IsArchive;
    /// <summary>
    /// Stop writes this on the caller's thread, and the camera thread reads it through
    /// IsEndOfStream and OnNewEvent, which is why it is volatile.
    /// </summary>
    protected volatile bool StopRequested;
    protected Guid ChannelId;
    protected ConnectionParameters conParams;
    protected SubStreamParameters subParams;
    /// <summary>
    /// Holds one element, or the caller's whole array. The archive constructor does not assign it,
    /// so AllSubParams is null for archive streams.
    /// </summary>
    protected SubStreamParameters[] allSubParams;
    private ChannelStreamTypes _streamFunctions;
    /// <summary>
    /// TryConnect clears this on every attempt. EnsureFrameSource fills it lazily, or
    /// SetFrameSource supplies it directly.
    /// </summary>
    protected DeviceFrameSource _frameSource;
    protected IParserFactory Statistics;
    protected bool AllowLogDelays;
    private Thread _cameraThread;
    protected string ResolvedAddress;
    protected int Port;
    protected string ChannelName;
    protected string AddressText;
    protected NetworkCredential Credentials;
    private readonly DelayMonitor _frameDelayMonitor = new DelayMonitor("DevFrameCame");
    private bool _isConnected;
    protected readonly IParserLog ErrorLog = new IParserLog(60000, false);
    /// <summary>
    /// Initialize adds one entry per ChannelStreamTypes value. Incoming frames and events set
    /// entries to true, and ReportNoDataConnection resets every entry to false.
    /// </summary>
    protected Dictionary<ChannelStreamTypes, bool> ActiveStreams = new Dictionary<ChannelStreamTypes, bool>();
    /// <summary>
    /// Holds the lowercased query-string form of subParams.AdditionalParams. It stays empty when no
    /// additional parameters are given, so every lookup falls back to its default.
    /// </summary>
    private NameValueCollection _additionalParams = new NameValueCollection();

    protected CameraStreamBase(ConnectionParameters conParams, SubStreamParameters subParams)
    {
        this.StateMachine = new FrameReaderBase();
        this.conParams = conParams;
        this.subParams = subParams;
        this.allSubParams = new SubStreamParameters[] { subParams };
        this.Initialize();
    }

    /// <summary>
    /// The archive parameters object is not stored. SubParams becomes a fresh MainStream entry, so
    /// the thread name and subParams.StreamFormat in TryConnect still have a value to read.
    /// </summary>
    protected CameraStreamBase(ConnectionParameters conParams, ArchiveSubStreamParameters subParams)
    {
        this.IsArchive = true;
        this.StateMachine = new ArchiveFrameReader();
        this.conParams = conParams;
        this.subParams = new SubStreamParameters(StreamTypes.MainStream);
        this.Initialize();
    }

    /// <summary>
    /// The first element becomes SubParams. An empty array makes subParams[0] throw
    /// IndexOutOfRangeException before Initialize runs.
    /// </summary>
    protected CameraStreamBase(ConnectionParameters conParams, SubStreamParameters[] subParams)
    {
        this.StateMachine = new FrameReaderBase();
        this.conParams = conParams;
        this.subParams = subParams[0];
        this.allSubParams = subParams;
        this.Initialize();
    }

    /// <summary>
    /// TryConnect calls this. A false return counts as a failed attempt, and any exception is
    /// turned into device events and log entries there.
    /// </summary>
    protected abstract bool TryOpenConnection();

    /// <summary>
    /// ReleaseConnection calls this after it raises DisconnectingDeviceEvent. Any exception other
    /// than ThreadAbortException is logged and swallowed.
    /// </summary>
    protected abstract void CloseConnection();

    /// <summary>
    /// ReceiveFramesSafely calls this after EnsureFrameSource. That method decides which exceptions
    /// are rethrown and which end in a ReceiveDataUnknownErrorDeviceEvent.
    /// </summary>
    protected abstract void ReceiveFrames();

    public ConnectionParameters ConParams
    {
        get
        {
            return this.conParams;
        }
    }

    public SubStreamParameters SubParams
    {
        get
        {
            return this.subParams;
        }
    }

    public SubStreamParameters[] AllSubParams
    {
        get
        {
            return this.allSubParams;
        }
    }

    /// <summary>
    /// In this class the value is read only by BuildThreadName, where its archive flags decide
    /// which extra parts are added to the name.
    /// </summary>
    public ChannelStreamTypes StreamFunctions
    {
        get
        {
            return this._streamFunctions;
        }
        set
        {
            this._streamFunctions = value;
        }
    }

    /// <summary>
    /// Every value other than MainStream maps to "ALTERNATIVE".
    /// </summary>
    private string StreamTypeToString(StreamTypes streamType)
    {
        return (streamType != StreamTypes.MainStream) ? "ALTERNATIVE" : "MAIN";
    }

    /// <summary>
    /// Invalid or unlisted formats return an empty string.
    /// </summary>
    private string StreamFormatToString(VideoStreamFormats videoStreamFormat)
    {
        switch (videoStreamFormat)
        {
            case VideoStreamFormats.MJPEG: return "MJPEG";
            case VideoStreamFormats.MPEG4: return "MPEG4";
            case VideoStreamFormats.H264: return "H264";
            case VideoStreamFormats.HEVC: return "HEVC - H.265";
        }
        return string.Empty;
    }

    /// <summary>
    /// conParams must already be assigned, because the memory manager, the TCP factory, the
    /// credentials and ChannelId are all built from it. subParams may be null.
    /// </summary>
    private void Initialize()
    {
        this.Statistics = new ConnectionTimer();
        this.MemoryManager = MediaServices.Factory.CreateBytesMemoryManager(0x1000000L, 0x80000);
        this.TcpFactory = MediaServices.Factory.CreateTcpClientFactory(this.conParams);
        this.Credentials = new NetworkCredential(this.conParams.Login, this.conParams.Password);
        this.ChannelId = this.conParams.Id;
        foreach (ChannelStreamTypes types in typeof(ChannelStreamTypes).GetEnumValues())
        {
            this.ActiveStreams.Add(types, false);
        }
        if (this.subParams != null)
        {
            if (this.subParams.AdditionalParams != null)
            {
                // The whole string is lowercased, values included, which is why GetAdditionalParam
                // lowercases its key. For example, "AllowLogDelays=True" is stored as key
                // "allowlogdelays" with value "true".
                string str = this.subParams.AdditionalParams.ToLowerInvariant();
                this._additionalParams = HttpUtility.ParseQueryString(str);
            }
        }
        // This must come after parsing, because the lookup reads _additionalParams.
        this.AllowLogDelays = this.GetAdditionalParam("AllowLogDelays", false);
    }

    public bool IsNarrow
    {
        get
        {
            return this.conParams.IsNarrow;
        }
    }

    public bool IsIpv6Enabled
    {
        get
        {
            return this.conParams.IsIpv6Enabled;
        }
    }

    public NetworkCredential DeviceCredentials
    {
        get
        {
            return this.Credentials;
        }
        set
        {
            this.Credentials = value;
        }
    }

    /// <summary>
    /// Both parts come from AddressParser, with the whole address or the invariant-culture text of
    /// defaultPort passed as the third argument. If int.TryParse rejects the resulting port text, a
    /// ParsingException is thrown and Port is left unusable.
    /// </summary>
    protected void ParseAddress(int defaultPort = 80)
    {
        this.ResolvedAddress = AddressParser.GetAddressPart(this.conParams.Address, AddressPart.IpAddress, this.conParams.Address);
        if (!int.TryParse(AddressParser.GetAddressPart(this.conParams.Address, AddressPart.Port, defaultPort.ToString(CultureInfo.InvariantCulture)), out this.Port))
        {
            throw new ParsingException(string.Format("Не удалось выделить адрес из заданной строки: {0}", this.conParams.Address));
        }
    }

    /// <summary>
    /// Each call builds a new thread and overwrites _cameraThread. Starting handlers run
    /// synchronously on the caller's thread before the new thread starts.
    /// </summary>
    public void Start()
    {
        this.StopRequested = false;
        string str = this.BuildThreadName();
        this._cameraThread = ThreadFactory.Create(str, new ThreadStart(this.RunCameraThread));
        this.OnStarting();
        this._cameraThread.Start();
    }

    /// <summary>
    /// The SteamType and StreamFormat parts are added only when an archive flag is set in
    /// StreamFunctions, and the raw flag drops the stream type. For example, ArchiveMainStream with
    /// an H264 main stream appends ", SteamType = MAIN, StreamFormat = H264".
    /// </summary>
    private string BuildThreadName()
    {
        string str = string.Format("ChannelId = {0}, SStype = {1}, SSFunctions = {2}, DevType = {3}, Ip = {4}", new object[] { this.ChannelId, base.GetType().Name, this._streamFunctions, DeviceTypeCatalog.GetDeviceType(this.conParams.DevTypeId), this.conParams.Address });
        if ((this._streamFunctions & (ChannelStreamTypes.ArchiveMainStream | ChannelStreamTypes.ArchiveAdditionalStream | ChannelStreamTypes.ArchiveRawStream)) != ChannelStreamTypes.None)
        {
            if ((this._streamFunctions & ChannelStreamTypes.ArchiveRawStream) == ChannelStreamTypes.None)
            {
                str = str + ", SteamType = " + this.StreamTypeToString(this.subParams.StreamType);
            }
            if (this.subParams.StreamFormat != VideoStreamFormats.Invalid)
            {
                str = str + ", StreamFormat = " + this.StreamFormatToString(this.subParams.StreamFormat);
            }
        }
        return str;
    }

    /// <summary>
    /// The method first waits 1000 ms for the thread. If it is still running, it calls
    /// ThreadHelper.StopThread and waits up to 15000 ms more. Stopped is raised and the info line
    /// is logged even when the thread is still alive.
    /// </summary>
    private void WaitForThreadStop(Thread thread)
    {
        if (!thread.Join(0x3e8))
        {
            ThreadHelper.StopThread(thread);
            if (!thread.Join(0x3a98))
            {
                Logger.Warning(string.Format("Не удалось дождаться завершения потока, Id = {0}, {1}", thread.ManagedThreadId, thread.Name));
            }
        }
        this.OnStopped();
        Logger.WriteInfo(string.Format("Поток получения кадров остановлен, Id = {0}, {1}", thread.ManagedThreadId, thread.Name));
    }

    /// <summary>
    /// Nothing happens beyond setting the flag if Start was never called. Archive streams block
    /// here for up to about 16 seconds. Live streams hand the wait to a long-running task, so Stop
    /// returns at once.
    /// </summary>
    public void Stop()
    {
        this.StopRequested = true;
        if (this._cameraThread != null)
        {
            Logger.WriteInfo(string.Format("Запущен процесс остановки потока получения кадров, Id = {0}, {1}.", this._cameraThread.ManagedThreadId, this._cameraThread.Name));
            if (this.IsArchive)
            {
                this.WaitForThreadStop(this._cameraThread);
            }
            else
            {
                Task a = new Task(new Action<object>(this.StopThreadInBackground), this._cameraThread, TaskCreationOptions.LongRunning);
                a.Start();
            }
            // This event is raised from the caller's thread, so the camera-thread suppression in
            // OnNewEvent does not drop it.
            this.RaiseDeviceEvent(new ConnectionAbortedDeviceEvent());
        }
    }

    public void UseDelayedFrameReader()
    {
        this.StateMachine = new DelayedFrameReader();
    }

    /// <summary>
    /// Frames pushed without an explicit type are tagged here: ArchiveRawStream for archives, and
    /// otherwise by whether SubParams is the main stream.
    /// </summary>
    protected ChannelStreamTypes GetStreamType()
    {
        if (this.IsArchive)
        {
            return ChannelStreamTypes.ArchiveRawStream;
        }
        if (this.subParams.StreamType != StreamTypes.MainStream)
        {
            return ChannelStreamTypes.ArchiveAdditionalStream;
        }
        return ChannelStreamTypes.ArchiveMainStream;
    }

    /// <summary>
    /// This is the live counterpart of GetStreamType, built with the same decision order.
    /// </summary>
    protected ChannelStreamTypes GetLiveStreamType()
    {
        if (this.IsArchive)
        {
            return ChannelStreamTypes.LiveRawStream;
        }
        if (this.subParams.StreamType != StreamTypes.MainStream)
        {
            return ChannelStreamTypes.LiveAdditionalStream;
        }
        return ChannelStreamTypes.LiveMainStream;
    }

    public event NewRawFrameEventHandler NewRawFrame;

    public event NewRawEventHandler NewEvent;

    protected void PushFrame(ChannelStreamTypes streamType, RawFrame frame)
    {
        this.OnNewRawFrame(streamType, frame);
    }

    private void OnNewRawFrame(ChannelStreamTypes streamType, RawFrame frame)
    {
        this.OnNewRawFrame(new NewRawFrameEventArgs(streamType, frame));
    }

    /// <summary>
    /// The stream is marked active before listeners run. The handler is copied into a local so that
    /// an unsubscribe on another thread between the null check and the call cannot leave a null
    /// delegate.
    /// </summary>
    protected void OnNewRawFrame(NewRawFrameEventArgs args)
    {
        this.ActiveStreams[args.StreamType] = true;
        NewRawFrameEventHandler handler = this.NewRawFrame;
        if (handler != null)
        {
            handler(this, args);
        }
    }

    /// <summary>
    /// Only this overload feeds the delay monitor, and only when the AllowLogDelays additional
    /// parameter parsed as true.
    /// </summary>
    protected void PushFrame(RawFrame frame)
    {
        this.OnNewRawFrame(this.GetStreamType(), frame);
        if (this.AllowLogDelays)
        {
            this._frameDelayMonitor.RecordEvent(frame.TimeStamp);
        }
    }

    protected void PushLiveFrame(ChannelStreamTypes streamType, RawFrame frame)
    {
        this.OnNewRawFrame(streamType, frame);
    }

    protected void PushLiveFrame(RawFrame frame)
    {
        this.OnNewRawFrame(this.GetLiveStreamType(), frame);
    }

    /// <summary>
    /// Events raised on the camera thread after Stop are dropped, while events from any other
    /// thread still go out. RuntimeHelpers.Equals compares the two Thread objects by reference.
    /// </summary>
    protected void OnNewEvent(NewEventEventArgs args)
    {
        if (!(this.StopRequested && RuntimeHelpers.Equals(Thread.CurrentThread, this._cameraThread)))
        {
            NewRawEventHandler handler = this.NewEvent;
            if (handler != null)
            {
                handler(this, args);
            }
        }
    }

    public void RaiseDeviceEvent(IpDeviceEvent deviceEvent)
    {
        this.OnNewEvent(new NewEventEventArgs(deviceEvent));
    }

    public void RaiseDoorphoneCall()
    {
        this.RaiseDeviceEvent(new DoorphoneCallDeviceEvent());
    }

    public void RaiseDoorphoneEndOfCall()
    {
        this.RaiseDeviceEvent(new DoorphoneEndOfCallDeviceEvent());
    }

    protected void RaiseMotionDetected(Rect[] areas)
    {
        // Both motion helpers mark MotionDetection as active, so a later disconnect includes it in
        // the NoDataConnection mask.
        this.ActiveStreams[ChannelStreamTypes.MotionDetection] = true;
        this.RaiseDeviceEvent(new MotionDetectedDeviceEvent(areas));
    }

    protected void RaiseNoMotionDetected()
    {
        this.ActiveStreams[ChannelStreamTypes.MotionDetection] = true;
        this.RaiseDeviceEvent(new NoMotionDetectedDeviceEvent());
    }

    protected void RaiseInputSignalLevelChanged(int input, int level)
    {
        this.ActiveStreams[ChannelStreamTypes.InputSignalLevel] = true;
        // The zero-based input index is shifted to one-based, so input 0 is reported as 1. The
        // output helper below shifts the same way.
        this.RaiseDeviceEvent(new InputSignalLevelChangedDeviceEvent(input + 1, level));
    }

    protected void RaiseOutputSignalLevelChanged(int output, bool level)
    {
        this.RaiseDeviceEvent(new OutputSignalLevelChangedDeviceEvent(output + 1, level));
    }

    /// <summary>
    /// The method ORs together every key marked active and raises the event only if at least one
    /// was active. For example, with LiveMainStream and MotionDetection active the mask is
    /// LiveMainStream | MotionDetection. All entries are then cleared, so each report covers only
    /// one connection period.
    /// </summary>
    protected void ReportNoDataConnection()
    {
        bool flag = false;
        ChannelStreamTypes none = ChannelStreamTypes.None;
        foreach (KeyValuePair<ChannelStreamTypes, bool> pair in this.ActiveStreams)
        {
            if (pair.Value)
            {
                flag = true;
                none |= pair.Key;
            }
        }
        if (flag)
        {
            NoDataConnectionDeviceEvent event2 = new NoDataConnectionDeviceEvent {
                StreamTypesMask = none
            };
            this.RaiseDeviceEvent(event2);
        }
        foreach (ChannelStreamTypes types2 in typeof(ChannelStreamTypes).GetEnumValues())
        {
            this.ActiveStreams[types2] = false;
        }
    }

    public bool IsConnected
    {
        get
        {
            return this._isConnected;
        }
    }

    /// <summary>
    /// Once Stop is called, the reader sees end of stream.
    /// </summary>
    bool IFrameSource.IsEndOfStream
    {
        get
        {
            return this.StopRequested;
        }
    }

    bool IFrameSource.IsReady()
    {
        return this.TryConnect();
    }

    void IFrameSource.ClearBuffer()
    {
        this.ReleaseConnection();
    }

    void IFrameSource.StartReceiving()
    {
        this.ReceiveFramesSafely();
    }

    /// <summary>
    /// This only announces the delay as a device event. The method does not wait itself.
    /// </summary>
    void IFrameSource.WaitFor(int delay)
    {
        this.RaiseDeviceEvent(new NextConnectionAttemptWillBeDeviceEvent(delay));
    }

    void IFrameSource.MarkEndOfArchive()
    {
        this.RaiseDeviceEvent(new ArchiveEndOfDataDeviceEvent());
    }

    /// <summary>
    /// The device event is raised before Connected handlers run, and IsConnected is already true
    /// while both happen.
    /// </summary>
    void IFrameSource.Connect()
    {
        this._isConnected = true;
        Logger.WriteInfo("Установлено подключение.");
        this.RaiseDeviceEvent(new EstablishedPhysicalConnectionDeviceEvent());
        EventHandler handler = this.Connected;
        if (handler != null)
        {
            handler(this, new EventArgs());
        }
    }

    public event EventHandler Connected;

    /// <summary>
    /// The NoDataConnection report and the log line happen only on a transition from connected, so
    /// repeated calls report once. Disconnected fires on every call.
    /// </summary>
    void IFrameSource.StopReceiving()
    {
        if (this._isConnected)
        {
            this._isConnected = false;
            this.ReportNoDataConnection();
            Logger.WriteInfo("Разорвано подключение.");
        }
        EventHandler handler = this.Disconnected;
        if (handler != null)
        {
            handler(this, new EventArgs());
        }
    }

    public event EventHandler Disconnected;

    public event EventHandler Stopped;

    public event EventHandler Starting;

    public bool HasFrameSource()
    {
        try
        {
            return (this.CreateFrameSource() != null);
        }
        catch (OutOfMemoryException)
        {
            throw;
        }
        catch (Exception)
        {
        }
        return true;
    }

    /// <summary>
    /// _frameSource is reset so that the next ReceiveFramesSafely builds a fresh source for this
    /// connection. The password is masked in the debug line. Every handled failure returns false,
    /// while OutOfMemoryException, ThreadAbortException and EndOfArchiveException propagate to the
    /// reader.
    /// </summary>
    private bool TryConnect()
    {
        bool flag2;
        try
        {
            this._frameSource = null;
            this.RaiseDeviceEvent(new ConnectionAttemptDeviceEvent());
            object[] all = new object[14];
            all[0] = "Формат видеопотока: ";
            all[1] = this.subParams.StreamFormat;
            all[2] = ". Включение звука: ";
            bool flag = this.conParams.IsSoundOn;
            all[3] = flag;
            all[4] = ". Включение встроенного детектора: ";
            flag = this.conParams.IsCamMDEnabled;
            all[5] = flag;
            all[6] = ". Номер видеоканала: ";
            all[7] = this.conParams.ChannelNum;
            all[8] = ". Логин: '";
            all[9] = this.conParams.Login;
            all[10] = "'. Пароль: '";
            all[11] = "***";
            all[12] = "'. Адресная строка: ";
            all[13] = this.conParams.Address;
            Logger.WriteDebug(string.Concat(all));
            flag2 = this.TryOpenConnection();
        }
        catch (OutOfMemoryException)
        {
            throw;
        }
        catch (ThreadAbortException)
        {
            throw;
        }
        catch (EndOfArchiveException)
        {
            throw;
        }
        catch (WebException exception)
        {
            // The check looks for "401" in the message text. A ConnectFailure status is only
            // logged, and any other status also raises ConnectionUnknownErrorDeviceEvent.
            if (exception.Message.Contains("401"))
            {
                this.HandleUnauthorized(exception);
            }
            else
            {
                if (!Equals(exception.Status, WebExceptionStatus.ConnectFailure))
                {
                    this.RaiseDeviceEvent(new ConnectionUnknownErrorDeviceEvent());
                }
                LogConnectionError(exception);
            }
            flag2 = false;
        }
        catch (UnauthorizedException exception2)
        {
            this.HandleUnauthorized(exception2);
            flag2 = false;
        }
        catch (CgiCommandExecutorException exception3)
        {
            // An unauthorized inner exception gets the authentication handling. Otherwise only the
            // inner exception is logged, and no unknown-error event is raised.
            if (exception3.InnerException is UnauthorizedException)
            {
                this.HandleUnauthorized(exception3);
            }
            else
            {
                LogConnectionError(exception3.InnerException);
            }
            flag2 = false;
        }
        catch (Exception exception4)
        {
            // SocketException is logged without an unknown-error event, and every other exception
            // raises one.
            if (!(exception4 is SocketException))
            {
                this.RaiseDeviceEvent(new ConnectionUnknownErrorDeviceEvent());
            }
            LogConnectionError(exception4);
            flag2 = false;
        }
        return flag2;
    }

    private static void LogConnectionError(Exception exception)
    {
        Logger.WriteExceptionInfo(exception, "Ошибка при попытке подключения к камере.");
    }

    /// <summary>
    /// The method raises UnauthorizedErrorDeviceEvent, records the failure in ErrorLog under the
    /// "Authentication" key, and writes a debug line with the same text.
    /// </summary>
    private void HandleUnauthorized(Exception exception)
    {
        this.RaiseDeviceEvent(new UnauthorizedErrorDeviceEvent());
        this.ErrorLog.Error("Authentication", exception, "* Ошибка при подключении к камере: Учетной записи с таким логином не существует, либо пароль неверный.", false);
        Logger.WriteDebug("* Ошибка при подключении к камере: Учетной записи с таким логином не существует, либо пароль неверный.");
    }

    /// <summary>
    /// Listeners get DisconnectingDeviceEvent before CloseConnection runs. Only
    /// ThreadAbortException escapes.
    /// </summary>
    private void ReleaseConnection()
    {
        try
        {
            this.RaiseDeviceEvent(new DisconnectingDeviceEvent());
            this.CloseConnection();
        }
        catch (ThreadAbortException)
        {
            throw;
        }
        catch (Exception exception)
        {
            Logger.WriteExceptionInfo(exception, "Ошибка при освобождении ресурсов.");
        }
    }

    /// <summary>
    /// The default implementation discards the sound frame. PushSound logs and swallows any
    /// exception an override throws.
    /// </summary>
    protected virtual void DeliverSound(RawSoundFrame frame)
    {
    }

    public void PushSound(RawSoundFrame frame)
    {
        try
        {
            this.DeliverSound(frame);
        }
        catch (Exception exception)
        {
            Logger.WriteExceptionInfo(exception, "Ошибка при отправке звука");
        }
    }

    protected virtual DeviceFrameSource CreateFrameSource()
    {
        return null;
    }

    /// <summary>
    /// An existing source, such as one passed to SetFrameSource, is kept rather than replaced.
    /// </summary>
    private void EnsureFrameSource()
    {
        if (this._frameSource == null)
        {
            this._frameSource = this.CreateFrameSource();
        }
    }

    /// <summary>
    /// The receive loop runs synchronously on the calling thread. Because _frameSource is already
    /// non-null, EnsureFrameSource keeps the supplied source.
    /// </summary>
    public void SetFrameSource(DeviceFrameSource frameSource)
    {
        this._frameSource = frameSource;
        ((IFrameSource) this).StartReceiving();
    }

    /// <summary>
    /// OutOfMemoryException, ThreadAbortException and EndOfArchiveException are rethrown untouched.
    /// Authentication and CGI failures are handled or logged first and then rethrown. Any other
    /// exception raises ReceiveDataUnknownErrorDeviceEvent and returns normally to the reader.
    /// </summary>
    private void ReceiveFramesSafely()
    {
        try
        {
            this.EnsureFrameSource();
            this.ReceiveFrames();
        }
        catch (OutOfMemoryException)
        {
            throw;
        }
        catch (ThreadAbortException)
        {
            throw;
        }
        catch (EndOfArchiveException)
        {
            throw;
        }
        catch (UnauthorizedException exception7)
        {
            this.HandleUnauthorized(exception7);
            throw;
        }
        catch (CgiCommandExecutorException exception5)
        {
            if (exception5.InnerException is UnauthorizedException)
            {
                this.HandleUnauthorized(exception5);
            }
            else
            {
                LogConnectionError(exception5.InnerException);
            }
            throw;
        }
        catch (Exception exception)
        {
            this.RaiseDeviceEvent(new ReceiveDataUnknownErrorDeviceEvent());
            Logger.WriteExceptionInfo(exception, "Ошибка при получении кадров с камеры.");
        }
    }

    /// <summary>
    /// The method polls IpDevicesCommon.SystemStarted with sleeps from RandomSource.NextRandom(1,
    /// 500), then waits a fixed 500 ms. Any exception that leaves the reader, including those
    /// rethrown by ReceiveFramesSafely, ends the thread here with a log entry.
    /// </summary>
    protected void RunCameraThread()
    {
        try
        {
            while (!IpDevicesCommon.SystemStarted)
            {
                ThreadHelper.SleepSafely(RandomSource.NextRandom(1, 500));
            }
            Thread.Sleep(500);
            this.StateMachine.Run(this);
        }
        catch (Exception exception)
        {
            Logger.WriteExceptionInfo(exception, "Ошибка при выполнении потока, работающего с камерой");
        }
    }

    /// <summary>
    /// Stopped and Starting are not cleared, so OnStopped in WaitForThreadStop still reaches their
    /// handlers. For live streams that wait runs in the background, so frame and event handlers may
    /// already be removed while the thread is still stopping.
    /// </summary>
    public void Dispose()
    {
        this.Stop();
        this.Connected = null;
        this.Disconnected = null;
        this.NewRawFrame = null;
        this.NewEvent = null;
    }

    protected virtual void OnStopped()
    {
        EventHandler handler = this.Stopped;
        if (handler != null)
        {
            handler(this, EventArgs.Empty);
        }
    }

    protected virtual void OnStarting()
    {
        EventHandler handler = this.Starting;
        if (handler != null)
        {
            handler(this, EventArgs.Empty);
        }
    }

    /// <summary>
    /// The signature matches EventHandler, so this can be attached directly to another object's
    /// event.
    /// </summary>
    protected void HandlePacketLost(object sender, EventArgs e)
    {
        // The packet-lost event is raised only when PacketLostEvent can be loaded from the
        // BrirarelSDK assembly at run time.
        if (!(Type.GetType("Gardalor.IpDevices.Events.PacketLostEvent, BrirarelSDK") == null))
        {
            this.RaisePacketLost();
        }
    }

    /// <summary>
    /// This raises the event without the type check done in HandlePacketLost.
    /// </summary>
    public void RaisePacketLost()
    {
        PacketLostEvent a = new PacketLostEvent();
        this.RaiseDeviceEvent(a);
    }

    /// <summary>
    /// The key is lowercased to match the parsed collection. A missing key returns
    /// defaultValue.ToString(), and a null defaultValue makes that call throw
    /// NullReferenceException.
    /// </summary>
    protected string GetAdditionalParam<T>(string key, T defaultValue)
    {
        key = key.ToLowerInvariant();
        string str = defaultValue.ToString();
        if (this._additionalParams.AllKeys.Contains<string>(key))
        {
            str = this._additionalParams[key];
        }
        return str;
    }

    /// <summary>
    /// Calls with a bool default bind here rather than to the generic overload, because C# prefers
    /// the non-generic candidate. A value such as "yes" fails bool.TryParse and returns the
    /// default.
    /// </summary>
    protected bool GetAdditionalParam(string key, bool defaultValue = false)
    {
        bool flag;
        if (bool.TryParse(this.GetAdditionalParam<string>(key, defaultValue.ToString()), out flag))
        {
            return flag;
        }
        return defaultValue;
    }

    /// <summary>
    /// A missing key or unparsable text such as "abc" returns defaultValue.
    /// </summary>
    protected int GetAdditionalParam(string key, int defaultValue = 0)
    {
        int num;
        if (int.TryParse(this.GetAdditionalParam<string>(key, defaultValue.ToString()), out num))
        {
            return num;
        }
        return defaultValue;
    }

    /// <summary>
    /// This runs on the task created in Stop. Nothing observes that task, so exceptions are logged
    /// here rather than lost.
    /// </summary>
    private void StopThreadInBackground(object state)
    {
        Thread arg = (Thread) state;
        try
        {
            this.WaitForThreadStop(arg);
        }
        catch (Exception exception)
        {
            Logger.WriteExceptionInfo(exception, string.Format("Не удалось остановить поток, Id = {0}, {1}", arg.ManagedThreadId, arg.Name));
        }
    }
}
