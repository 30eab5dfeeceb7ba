/*
 * Abstract base for one camera channel connection: it reads connection and sub-stream settings,
 * runs a worker thread that waits for system start-up and then hands control to a state object,
 * and turns driver callbacks into frame and device events. A derived class supplies OpenStream,
 * PlaybackLoop and ClearSources. The state object receives this instance as a CameraConnection,
 * whose explicit members open the connection, run the working cycle and report connect, loss and
 * reconnect timing. Frames and signal changes set per-stream-kind flags, which are reported as one
 * mask and cleared when a connection is lost. A session is started with StartSessionInternal and
 * ended with StopSessionInternal or Dispose.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using System.Web;
using System.Windows;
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

public abstract class CameraStreamBase : IDisposable, CameraConnection
{
	/// <summary>
	/// Strategy that drives connecting and playback; the constructor picks the live or archive
	/// worker, and SwitchToFastRetry replaces it. WorkingOfDevice reads it once per worker run, so
	/// a replacement made after that point applies to the next session started.
	/// </summary>
	protected StreamState currentState;

	protected IBytesMemoryManager memoryManager;

	protected ITcpClientFactory tcpClientFactory;

	/// <summary>
	/// True only when the archive constructor was used; it selects archive stream kinds and makes
	/// stopping wait synchronously.
	/// </summary>
	protected readonly bool isArchive;

	protected volatile bool isRunning;

	protected Guid channelId;

	protected ConnectionParameters conParams;

	protected SubStreamParameters subParams;

	protected SubStreamParameters[] allSubParams;

	private ChannelStreamTypes supportedStreamTypes;

	/// <summary>
	/// Parser set up for the working cycle; CheckCanConnect clears it so InitFrameSource builds a
	/// new one, while RunWithFrameSource puts in a ready one.
	/// </summary>
	protected ParserParameters frameSource;

	protected FrameAssembler frameAssembler;

	protected bool logFrameDelays;

	private WorkerThread workerThread;

	protected string ipAddress;

	protected int port;

	protected string auxiliaryText;

	protected string auxiliaryLabel;

	protected NetworkCredential credentials;

	/// <summary>
	/// Set by HandleConnected and cleared by HandleConnectionLost, so a loss is reported only once
	/// per established connection.
	/// </summary>
	private bool isConnected;

	protected abstract bool OpenStream(CancellationToken token);

	protected abstract void ClearSources();

	protected abstract void PlaybackLoop(CancellationToken token);

	private readonly ReceiveDelayMonitor frameArrivalMonitor = new ReceiveDelayMonitor("DevFrameCame");

	protected readonly RateLimitedLogger authenticationLog = new RateLimitedLogger(300000, false);

	/// <summary>
	/// One entry per ChannelStreamTypes value, all filled in by Init; an entry turns true when that
	/// kind delivers data and is reset by HandleIfNoDataConnection.
	/// </summary>
	protected Dictionary<ChannelStreamTypes, bool> streamFlags = new Dictionary<ChannelStreamTypes, bool>();

	/// <summary>
	/// Lower-cased key/value pairs parsed from the sub-stream's AdditionalParams query string;
	/// empty when there are none.
	/// </summary>
	private NameValueCollection additionalParams = new NameValueCollection();

	bool CameraConnection.IsStarted
	{
		get
		{
			return this.isRunning;
		}
	}

	public ChannelStreamTypes StreamTypes
	{
		get
		{
			return this.supportedStreamTypes;
		}
		set
		{
			this.supportedStreamTypes = value;
		}
	}

	public bool IsConnected
	{
		get
		{
			return this.isConnected;
		}
	}

	public bool IsNarrow
	{
		get
		{
			return this.conParams.IsNarrow;
		}
	}

	public bool UsesIpv6
	{
		get
		{
			return this.conParams.IsIpv6Enabled;
		}
	}

	public NetworkCredential Credentials
	{
		get
		{
			return this.credentials;
		}
		set
		{
			this.credentials = value;
		}
	}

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

	protected CameraStreamBase(ConnectionParameters conParams, SubStreamParameters subParams)
	{
		this.currentState = new CameraFrameWorker();
		this.conParams = conParams;
		this.subParams = subParams;
		this.allSubParams = new SubStreamParameters[]
		{
			subParams
		};
		this.Init();
	}

	/// <summary>
	/// Archive playback has a single primary sub-stream built here; allSubParams is left unset in
	/// this case.
	/// </summary>
	protected CameraStreamBase(ConnectionParameters conParams, ArchiveSubStreamParameters subParams)
	{
		this.isArchive = true;
		this.currentState = new EndOfArchiveAwareWorker();
		this.conParams = conParams;
		this.subParams = new SubStreamParameters(Gardalor.StreamTypes.Primary);
		this.Init();
	}

	protected CameraStreamBase(ConnectionParameters conParams, SubStreamParameters[] subParams)
	{
		this.currentState = new CameraFrameWorker();
		this.conParams = conParams;
		// The first element becomes the current sub-stream, so the array must hold at least one
		// element.
		this.subParams = subParams[0];
		this.allSubParams = subParams;
		this.Init();
	}

	/// <summary>
	/// Gives the display text used in the session description; any other format, including
	/// Undefined, yields an empty string.
	/// </summary>
	private string StreamFormatToString(VideoStreamFormats videoStreamFormat)
	{
		switch (videoStreamFormat)
		{
		case VideoStreamFormats.HEVC:
			return "HEVC - H.265";
		case VideoStreamFormats.H264:
			return "H264";
		default:
			if (videoStreamFormat == VideoStreamFormats.MJPEG)
			{
				return "MJPEG";
			}
			if (videoStreamFormat == VideoStreamFormats.MPEG4)
			{
				return "MPEG4";
			}
			if (videoStreamFormat == VideoStreamFormats.MxPEG)
			{
				return "MxPEG";
			}
			return string.Empty;
		}
	}

	private void Init()
	{
		// Runs after each constructor has set conParams and subParams, since the credentials,
		// channel id and extra parameters are all read from them.
		this.frameAssembler = new ParserFactoryImpl();
		this.memoryManager = PluginHostHolder.Host.CreateBytesMemoryManager(0x1000000L, 0x80000);
		this.tcpClientFactory = new StandardTcpClientFactory();
		this.credentials = new NetworkCredential(this.conParams.Login, this.conParams.Password);
		this.channelId = this.conParams.Id;
		foreach (object enumValue in typeof(ChannelStreamTypes).GetEnumValues())
		{
			ChannelStreamTypes key = (ChannelStreamTypes)enumValue;
			this.streamFlags.Add(key, false);
		}
		if (((this.subParams != null) ? this.subParams.AdditionalParams : null) != null)
		{
			// The whole query is lower-cased, so keys and values come back in lower case. For
			// example "AllowLogDelays=True" becomes allowlogdelays=true, and
			// GetAdditionalParam("AllowLogDelays", false) then returns true.
			string query = this.subParams.AdditionalParams.ToLowerInvariant();
			this.additionalParams = HttpUtility.ParseQueryString(query);
		}
		this.logFrameDelays = this.GetAdditionalParam("AllowLogDelays", false);
	}

	/// <summary>
	/// Splits conParams.Address into ipAddress and port. When no port can be taken from the
	/// address, the default's invariant text is used, and a secure connection always replaces the
	/// caller's default with 443.
	/// </summary>
	protected void SetServerAndPort(int defaultPort = 80)
	{
		if (ConnectionParametersExtensions.IsSecureConnectionEnabled(this.conParams))
		{
			defaultPort = 443;
		}
		this.ipAddress = AddressParser.GetAddressPart(this.conParams.Address, AddressPart.IpAddress, this.conParams.Address);
		// A port part that is not an integer throws ParsingException, so the caller gets no
		// half-set address.
		if (!int.TryParse(AddressParser.GetAddressPart(this.conParams.Address, AddressPart.Port, defaultPort.ToString(CultureInfo.InvariantCulture)), out this.port))
		{
			throw new ParsingException(string.Format("Не удалось выделить адрес из заданной строки: {0}", this.conParams.Address));
		}
	}

	/// <summary>
	/// The description is built and Starting is raised before the thread starts, so subscribers see
	/// the start before any frame or event from the new thread.
	/// </summary>
	public void StartSessionInternal()
	{
		this.isRunning = false;
		string eventStartingString = this.GetEventStartingString();
		this.OnStartingSession();
		this.workerThread = WorkerThread.Start(new ListenHandler(this.WorkingOfDevice), eventStartingString);
	}

	/// <summary>
	/// Describes the session for the thread start: channel, class, stream kinds, model and address.
	/// Only primary-group or archive streams add more; live ones add the stream type in upper case,
	/// and both add the format when it is defined.
	/// </summary>
	private string GetEventStartingString()
	{
		string description = string.Format("ChannelId = {0}, SStype = {1}, SSFunctions = {2}, DevType = {3}, Ip = {4}", new object[]
		{
			this.channelId,
			base.GetType().Name,
			this.supportedStreamTypes,
			ModelNameCache.GetModelName(this.conParams.DevTypeId),
			this.conParams.Address
		});
		bool isArchive = (this.supportedStreamTypes & ChannelStreamTypes.PrimaryArchive) != ChannelStreamTypes.None;
		if (!StreamTypeConverter.IsPrimaryStreamGroup(this.supportedStreamTypes) && !isArchive)
		{
			return description;
		}
		if (!isArchive)
		{
			description = description + ", SteamType = " + this.subParams.StreamType.ToString().ToUpper();
		}
		if (this.subParams.StreamFormat != VideoStreamFormats.Undefined)
		{
			description = description + ", StreamFormat = " + this.StreamFormatToString(this.subParams.StreamFormat);
		}
		return description;
	}

	/// <summary>
	/// Gives the thread one second to end by itself, then asks it to stop and waits up to 15 more
	/// seconds. Stopped is raised and the stop is logged even when the thread still has not ended.
	/// </summary>
	private void StopSessionAndWaitToStop(WorkerThread thread)
	{
		if (!thread.JoinWithTimeout(1000))
		{
			thread.Stop();
			if (!thread.JoinWithTimeout(15000))
			{
				LogFacade.LogErrorMessage(string.Format("Не удалось дождаться завершения потока, Id = {0}, {1}", thread.ManagedThreadId, thread.Name));
			}
		}
		this.OnSessionStopped();
		LogFacade.LogInformation(string.Format("Поток получения кадров остановлен, Id = {0}, {1}", thread.ManagedThreadId, thread.Name));
	}

	/// <summary>
	/// Archive sessions are stopped on the caller's thread. Live ones are stopped on a long-running
	/// task, so the caller does not wait up to 16 seconds. ConnectionAborted is raised only if a
	/// worker thread was ever started.
	/// </summary>
	public void StopSessionInternal()
	{
		this.isRunning = true;
		if (this.workerThread != null)
		{
			LogFacade.LogInformation(string.Format("Запущен процесс остановки потока получения кадров, Id = {0}, {1}.", this.workerThread.ManagedThreadId, this.workerThread.Name));
			if (this.isArchive)
			{
				this.StopSessionAndWaitToStop(this.workerThread);
			}
			else
			{
				Task task = new Task(new Action<object>(this.StopThreadAsync), this.workerThread, TaskCreationOptions.LongRunning);
				task.Start();
			}
			this.RaiseEvent(new ConnectionAbortedDeviceEvent());
		}
	}

	public void SwitchToFastRetry()
	{
		this.currentState = new FastRetryWorker();
	}

	/// <summary>
	/// Stream kind given to main frames: PrimaryArchive for archive playback, otherwise the primary
	/// kind mapped from the sub-stream's type.
	/// </summary>
	protected ChannelStreamTypes GetChannelStreamTypeAccordingToStreamType()
	{
		if (this.isArchive)
		{
			return ChannelStreamTypes.PrimaryArchive;
		}
		return StreamTypeExtensions.ToPrimaryChannelType(this.subParams.StreamType);
	}

	/// <summary>
	/// Matching kind for secondary frames: SecondaryArchive for archive playback, otherwise the
	/// secondary kind of the sub-stream's type.
	/// </summary>
	protected ChannelStreamTypes GetFrameEventCorrespondingToStreamType()
	{
		if (this.isArchive)
		{
			return ChannelStreamTypes.SecondaryArchive;
		}
		return StreamTypeExtensions.ToSecondaryChannelType(this.subParams.StreamType);
	}

	public event NewRawFrameEventHandler RawFrameReceived;

	public event NewRawEventHandler EventReceived;

	protected void PushFrame(ChannelStreamTypes streamType, RawFrame frame)
	{
		this.RaiseNewRawFrameEvent(streamType, frame);
	}

	private void RaiseNewRawFrameEvent(ChannelStreamTypes streamType, RawFrame frame)
	{
		this.RaiseNewRawFrameEvent(new NewRawFrameEventArgs(streamType, frame));
	}

	/// <summary>
	/// The flag is set before the subscriber check, so data counts as received even when no one
	/// listens. The handler is copied to a local first, so an unsubscribe between the check and the
	/// call cannot cause a null call.
	/// </summary>
	protected void RaiseNewRawFrameEvent(NewRawFrameEventArgs args)
	{
		this.streamFlags[args.StreamType] = true;
		NewRawFrameEventHandler rawFrameReceived = this.RawFrameReceived;
		if (rawFrameReceived == null)
		{
			return;
		}
		rawFrameReceived(this, args);
	}

	protected void PushFrame(RawFrame frame)
	{
		this.RaiseNewRawFrameEvent(this.GetChannelStreamTypeAccordingToStreamType(), frame);
		if (!this.logFrameDelays)
		{
			return;
		}
		// The delay monitor is fed only when AllowLogDelays is on, and only after subscribers have
		// handled the frame.
		this.frameArrivalMonitor.RegisterEvent(frame.TimeStamp);
	}

	protected void PushSecondaryFrame(ChannelStreamTypes streamType, RawFrame frame)
	{
		this.RaiseNewRawFrameEvent(streamType, frame);
	}

	protected void PushSecondaryFrame(RawFrame frame)
	{
		this.RaiseNewRawFrameEvent(this.GetFrameEventCorrespondingToStreamType(), frame);
	}

	/// <summary>
	/// Events raised on the worker thread itself are dropped while isRunning is set, which
	/// StopSessionInternal does; events from any other thread are always passed on.
	/// </summary>
	protected void RaiseEvents(NewEventEventArgs args)
	{
		if (this.isRunning && Thread.CurrentThread == this.workerThread.ManagedThread)
		{
			return;
		}
		NewRawEventHandler eventReceived = this.EventReceived;
		if (eventReceived == null)
		{
			return;
		}
		eventReceived(this, args);
	}

	public void RaiseEvent(IpDeviceEvent ev)
	{
		this.RaiseEvents(new NewEventEventArgs(ev));
	}

	protected void SendCameraBuiltInAnalystEvent(RawEvent ev)
	{
		this.RaiseEvents(new NewEventEventArgs(ev));
	}

	public void SendDoorphoneCallEvent()
	{
		this.RaiseEvent(new DoorphoneCallDeviceEvent());
	}

	public void SendDoorphoneEndOfCallEvent()
	{
		this.RaiseEvent(new DoorphoneEndOfCallDeviceEvent());
	}

	protected void OnMotionDetected(Rect[] rects)
	{
		this.streamFlags[ChannelStreamTypes.MotionDetector] = true;
		this.RaiseEvent(new MotionDetectedDeviceEvent(rects));
	}

	protected void OnNoMotionDetected()
	{
		this.streamFlags[ChannelStreamTypes.MotionDetector] = true;
		this.RaiseEvent(new NoMotionDetectedDeviceEvent());
	}

	protected void OnInputSignalLevelChanged(int inputNumber, int level)
	{
		this.streamFlags[ChannelStreamTypes.InputSignals] = true;
		// Drivers number inputs from zero and events from one, so input 0 is reported as input 1.
		// Output changes below are shifted the same way but set no stream flag.
		this.RaiseEvent(new InputSignalLevelChangedDeviceEvent(inputNumber + 1, level));
	}

	protected void OnOutputSignalLevelChanged(int outputNumber, bool state)
	{
		this.RaiseEvent(new OutputSignalLevelChangedDeviceEvent(outputNumber + 1, state));
	}

	/// <summary>
	/// Reports only the stream kinds that produced data since the last reset, as one bit mask, then
	/// clears every flag so the next loss reports only fresh activity. With no flags set, no event
	/// is raised.
	/// </summary>
	// How far a connection attempt has come (percent), as the drivers report it before a step that may block; nothing
	// shows it, so it goes to the debug log.
	protected void SetConnectionProgress(int percent)
	{
		LogFacade.LogDebugMessage(string.Format("Подключение: {0}%", percent));
	}

	/// <summary>
	/// Builds the mask by OR-ing every key whose flag is set. For example, with MotionDetector and
	/// InputSignals set, one event carries MotionDetector | InputSignals. Flags are then reset in a
	/// second loop over the enum values, so the dictionary is not written to while it is being
	/// enumerated.
	/// </summary>
	protected void HandleIfNoDataConnection()
	{
		bool anyStreamActive = false;
		ChannelStreamTypes channelStreamTypes = ChannelStreamTypes.None;
		foreach (KeyValuePair<ChannelStreamTypes, bool> keyValuePair in this.streamFlags)
		{
			if (keyValuePair.Value)
			{
				anyStreamActive = true;
				channelStreamTypes |= keyValuePair.Key;
			}
		}
		if (anyStreamActive)
		{
			this.RaiseEvent(new NoDataConnectionDeviceEvent
			{
				StreamTypesMask = channelStreamTypes
			});
		}
		foreach (object enumValue in typeof(ChannelStreamTypes).GetEnumValues())
		{
			ChannelStreamTypes key = (ChannelStreamTypes)enumValue;
			this.streamFlags[key] = false;
		}
	}

	bool CameraConnection.CheckCanConnect(CancellationToken token)
	{
		return this.CheckCanConnect(token);
	}

	/// <summary>
	/// Clears the parser, reports the attempt, logs the settings with the password masked, then
	/// calls OpenStream. Out-of-memory, thread-abort and end-of-archive errors pass through. Every
	/// other failure is turned into an event or a log entry and a false result.
	/// </summary>
	private bool CheckCanConnect(CancellationToken token)
	{
		bool result;
		try
		{
			this.frameSource = null;
			this.RaiseEvent(new ConnectionAttemptDeviceEvent());
			LogFacade.LogDebugMessage(string.Concat(new string[]
			{
				"Формат видеопотока: ",
				this.subParams.StreamFormat.ToString(),
				". Включение звука: ",
				this.conParams.IsSoundOn.ToString(),
				". Включение встроенного детектора: ",
				this.conParams.IsCamMDEnabled.ToString(),
				". Номер видеоканала: ",
				this.conParams.ChannelNum.ToString(CultureInfo.InvariantCulture),
				". Логин: '",
				this.conParams.Login,
				"'. Пароль: '",
				"***",
				"'. Адресная строка: ",
				this.conParams.Address
			}));
			result = this.OpenStream(token);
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
		catch (WebException ex)
		{
			// A 401 status shows up only in the message text, so the message is searched. Other
			// web errors raise the unknown-error event, except a plain connect failure, which is
			// only logged.
			if (ex.Message.Contains("401"))
			{
				this.HandleUnauthorized(ex);
			}
			else
			{
				if (ex.Status != WebExceptionStatus.ConnectFailure)
				{
					this.RaiseEvent(new ConnectionUnknownErrorDeviceEvent());
				}
				LogConnectException(ex);
			}
			result = false;
		}
		catch (UnauthorizedException e)
		{
			this.HandleUnauthorized(e);
			result = false;
		}
		catch (CgiCommandExecutorException ex)
		{
			// A CGI failure counts as an authentication error only when its inner exception is
			// one; otherwise only the inner exception is logged.
			if (ex.InnerException is UnauthorizedException)
			{
				this.HandleUnauthorized(ex);
			}
			else
			{
				LogConnectException(ex.InnerException);
			}
			result = false;
		}
		catch (Exception ex)
		{
			// Socket errors are only logged; any other unexpected error also raises the
			// unknown-error event.
			if (!(ex is SocketException))
			{
				this.RaiseEvent(new ConnectionUnknownErrorDeviceEvent());
			}
			LogConnectException(ex);
			result = false;
		}
		return result;
	}

	private static void LogConnectException(Exception e)
	{
		LogFacade.LogExceptionMessage(e, "Ошибка при попытке подключения к камере.");
	}

	/// <summary>
	/// The event and the debug message go out on every failure, while the throttled logger limits
	/// how often the full exception is written.
	/// </summary>
	private void HandleUnauthorized(Exception e)
	{
		this.RaiseEvent(new UnauthorizedErrorDeviceEvent());
		this.authenticationLog.ThrottledException("Authentication", e, "* Ошибка при подключении к камере: Учетной записи с таким логином не существует, либо пароль неверный.", false);
		LogFacade.LogDebugMessage("* Ошибка при подключении к камере: Учетной записи с таким логином не существует, либо пароль неверный.");
	}

	void CameraConnection.HandleDisconnected()
	{
		this.Disconnect();
	}

	/// <summary>
	/// Subscribers are told of the disconnect before the derived class frees its sources. A failure
	/// while freeing is logged so that disconnect handling continues; a thread abort is passed on.
	/// </summary>
	private void Disconnect()
	{
		try
		{
			this.RaiseEvent(new DisconnectingDeviceEvent());
			this.ClearSources();
		}
		catch (ThreadAbortException)
		{
			throw;
		}
		catch (Exception ex)
		{
			LogFacade.LogExceptionMessage(ex, "Ошибка при освобождении ресурсов.");
		}
	}

	/// <summary>
	/// Does nothing by default; classes that can send sound to the device override it.
	/// </summary>
	protected virtual void PushSoundFrame(RawSoundFrame frame)
	{
	}

	/// <summary>
	/// Any failure while sending sound is logged and not passed to the caller.
	/// </summary>
	public void SendSound(RawSoundFrame frame)
	{
		try
		{
			this.PushSoundFrame(frame);
		}
		catch (Exception ex)
		{
			LogFacade.LogExceptionMessage(ex, "Ошибка при отправке звука");
		}
	}

	public bool CanCreateParser()
	{
		bool result;
		try
		{
			result = this.CreateRtpParser() != null;
		}
		catch (OutOfMemoryException)
		{
			throw;
		}
		catch (Exception)
		{
			result = true;
		}
		return result;
	}

	protected virtual ParserParameters CreateRtpParser()
	{
		return null;
	}

	/// <summary>
	/// Keeps a parser already given by RunWithFrameSource and creates one only when none is set.
	/// </summary>
	private void InitFrameSource()
	{
		if (this.frameSource == null)
		{
			this.frameSource = this.CreateRtpParser();
		}
	}

	public void RunWithFrameSource(ParserParameters source, CancellationToken token)
	{
		this.frameSource = source;
		((CameraConnection)this).WorkingCycle(token);
	}

	/// <summary>
	/// Authentication and CGI failures are reported and then thrown again, so the state object that
	/// called this sees them. Any other error ends the cycle normally after raising the
	/// receive-error event.
	/// </summary>
	void CameraConnection.WorkingCycle(CancellationToken token)
	{
		try
		{
			this.InitFrameSource();
			this.PlaybackLoop(token);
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
		catch (UnauthorizedException e)
		{
			this.HandleUnauthorized(e);
			throw;
		}
		catch (CgiCommandExecutorException ex)
		{
			if (ex.InnerException is UnauthorizedException)
			{
				this.HandleUnauthorized(ex);
			}
			else
			{
				LogConnectException(ex.InnerException);
			}
			throw;
		}
		catch (Exception e)
		{
			this.RaiseEvent(new ReceiveDataUnknownErrorDeviceEvent());
			LogFacade.LogExceptionMessage(e, "Ошибка при получении кадров с камеры.");
		}
	}

	/// <summary>
	/// Thread body: polls in random 1–500 ms sleeps until the system has started, so channels do
	/// not all wake together, then waits another 500 ms and runs the state object until it returns.
	/// Any error is logged, which ends the thread.
	/// </summary>
	protected void WorkingOfDevice(ThreadContext context)
	{
		try
		{
			CancellationToken token = context.Token;
			while (!token.IsCancellationRequested && !IpDevicesCommon.SystemStarted)
			{
				WorkerThread.SleepSafely(ThreadSafeRandom.GetRandom(1, 500));
			}
			Thread.Sleep(500);
			this.currentState.Configure(this, token);
		}
		catch (Exception e)
		{
			LogFacade.LogExceptionMessage(e, "Ошибка при выполнении потока, работающего с камерой");
		}
	}

	void CameraConnection.OnReconnectingInSec(int seconds)
	{
		this.RaiseEvent(new NextConnectionAttemptWillBeDeviceEvent(seconds));
	}

	void CameraConnection.OnArchiveEndOfData()
	{
		this.RaiseEvent(new ArchiveEndOfDataDeviceEvent());
	}

	void CameraConnection.HandleConnected()
	{
		this.isConnected = true;
		LogFacade.LogInformation("Установлено подключение.");
		this.RaiseEvent(new EstablishedPhysicalConnectionDeviceEvent());
		EventHandler connected = this.Connected;
		if (connected == null)
		{
			return;
		}
		connected(this, new EventArgs());
	}

	public event EventHandler Connected;

	/// <summary>
	/// NoDataConnection and the log line come only after a real connection, but Disconnected is
	/// raised on every call, including failed first attempts.
	/// </summary>
	void CameraConnection.HandleConnectionLost()
	{
		if (this.isConnected)
		{
			this.isConnected = false;
			this.HandleIfNoDataConnection();
			LogFacade.LogInformation("Разорвано подключение.");
		}
		EventHandler disconnected = this.Disconnected;
		if (disconnected == null)
		{
			return;
		}
		disconnected(this, new EventArgs());
	}

	public event EventHandler Disconnected;

	/// <summary>
	/// Stops the session first, then drops all frame, event, connect and disconnect subscribers.
	/// </summary>
	public void Dispose()
	{
		this.StopSessionInternal();
		this.Connected = null;
		this.Disconnected = null;
		this.RawFrameReceived = null;
		this.EventReceived = null;
	}

	public event EventHandler Stopped;

	protected virtual void OnSessionStopped()
	{
		EventHandler stopped = this.Stopped;
		if (stopped == null)
		{
			return;
		}
		stopped(this, EventArgs.Empty);
	}

	public event EventHandler Starting;

	protected virtual void OnStartingSession()
	{
		EventHandler starting = this.Starting;
		if (starting == null)
		{
			return;
		}
		starting(this, EventArgs.Empty);
	}

	/// <summary>
	/// Sends the packet-loss event only when its type can be found by that assembly-qualified name;
	/// Type.GetType returns null here instead of throwing.
	/// </summary>
	protected void OnBuildInSimpleAnalyticsPacketLost(object sender, EventArgs args)
	{
		if (Type.GetType("Gardalor.IpDevices.Events.PacketLostEvent, MacroscopSDK") == null)
		{
			return;
		}
		this.SendPacketLostBuildInEvent();
	}

	public void SendPacketLostBuildInEvent()
	{
		PacketLostEvent ev = new PacketLostEvent();
		this.RaiseEvent(ev);
	}

	/// <summary>
	/// Keys are lower-cased to match the parsed collection. A missing key returns the default's
	/// text, so the default must not be null.
	/// </summary>
	protected string GetAdditionalParam<T0>(string key, T0 defaultValue)
	{
		key = key.ToLowerInvariant();
		string value = defaultValue.ToString();
		if (this.additionalParams.AllKeys.Contains(key))
		{
			value = this.additionalParams[key];
		}
		return value;
	}

	/// <summary>
	/// An unparsable value falls back to the default; bool.TryParse ignores case, so the
	/// lower-cased "true" still parses.
	/// </summary>
	protected bool GetAdditionalParam(string key, bool defaultValue = false)
	{
		bool result;
		if (bool.TryParse(this.GetAdditionalParam<string>(key, defaultValue.ToString()), out result))
		{
			return result;
		}
		return defaultValue;
	}

	/// <summary>
	/// A missing or non-numeric value returns the default; for example "port=abc" gives
	/// defaultValue.
	/// </summary>
	protected int GetAdditionalParam(string key, int defaultValue = 0)
	{
		int result;
		if (int.TryParse(this.GetAdditionalParam<string>(key, defaultValue.ToString()), out result))
		{
			return result;
		}
		return defaultValue;
	}

	/// <summary>
	/// Runs on the stop task, where no caller can catch a failure, so any error is logged here.
	/// </summary>
	private void StopThreadAsync(object state)
	{
		WorkerThread thread = (WorkerThread)state;
		try
		{
			this.StopSessionAndWaitToStop(thread);
		}
		catch (Exception e)
		{
			LogFacade.LogExceptionMessage(e, string.Format("Не удалось остановить поток, Id = {0}, {1}", thread.ManagedThreadId, thread.Name));
		}
	}
}
