/*
 * Registers the integration as a host plugin, which installs a shared static logger and registers
 * the raw event type. It also provides a console logger and a console test harness. The harness
 * connects to the server, saves the device, device group, door and door group lists to timestamped
 * files, then logs, stores and parses each incoming message until an empty one arrives.
 * AppLogger.Logger is the one piece of shared state, set either by Initialize or by RunTest. The
 * settings classes hold connection parameters and derive the base URL, and the channel settings
 * hold lists of monitored doors and devices.
 */
using System.Diagnostics;
using System.Runtime.InteropServices;
using Gardalor;

[Guid("92502E08-9E94-4C9A-9E39-01695AD4C7F8")]
[PluginGUILocalizedName("Plugins.Integration.Biostar2.PluginName")]
public class AppLogger : IPlugin
{
	public const string ModuleGuid = "0538DFDB-F056-48B0-8F73-884E9165CB13";
	[DebuggerBrowsable(DebuggerBrowsableState.Never)]
	private static IMcLogger _logger;
	/// <summary>
	/// Process-wide logger used through AppLogger.Logger; the static field starts as null, so any
	/// logging call made before Initialize or RunTest assigns it throws NullReferenceException.
	/// </summary>
	public static IMcLogger Logger
	{
		get
		{
			return _logger;
		}
		set
		{
			_logger = value;
		}
	}

	public System.Guid Id => _id;
	public string Name => _name;
	public string Description => _description;
	/// <summary>
	/// Takes the logger named "CalneTia" from the host's log manager and registers BiostarRawEvent
	/// as an external event type the host can receive.
	/// </summary>
	public void Initialize(Gardalor.IPluginHost host)
	{
		Logger = host.GetLogManager().GetLogger("CalneTia");
		host.RegisterExternalEvent(typeof (CalneTia.BiostarRawEvent));
	}

	[DebuggerBrowsable(DebuggerBrowsableState.Never)]
	private readonly System.Guid _id = new System.Guid("B6F509CB-8B68-4CA0-88EC-C10A1A5C04FA");

	[DebuggerBrowsable(DebuggerBrowsableState.Never)]
	private readonly string _name = "Plugins.Integration.Biostar2.PluginName";

	[DebuggerBrowsable(DebuggerBrowsableState.Never)]
	private readonly string _description = string.Empty;
}

/// <summary>
/// Writes every message to standard output; only LogInfo and LogException put a UTC timestamp line
/// before the text.
/// </summary>
internal class ConsoleLogger : Gardalor.IMcLogger
{
	public void LogInfo(string info)
	{
		string timestamp = System.DateTime.UtcNow.ToString("yyyy-MM-dd-hh-mm-ss");
		System.Console.WriteLine($"{timestamp}\r\n{info}");
	}

	public void LogError(string info)
	{
		System.Console.WriteLine(info);
	}
	public void LogException(System.Exception e, string info)
	{
		string timestamp = System.DateTime.UtcNow.ToString("yyyy-MM-dd-hh-mm-ss");
		System.Console.WriteLine($"{timestamp} \r\nException: \r\n Info: {info}]\r\n {e}");
	}

	public void LogDebug(string info)
	{
		System.Console.WriteLine(info);
	}
	public void LogDebugException(System.Exception ex, string info)
	{
		System.Console.WriteLine($"Exception: \r\n Info: {info}]\r\n {ex}");
	}
	public void LogInfoException(System.Exception ex, string info)
	{
		System.Console.WriteLine($"Exception: \r\n Info: {info}]\r\n {ex}");
	}

	public string Name => string.Empty;
}

namespace CalneTia
{
	using System;
	using System.IO;
	using System.Net;
	using System.Net.Security;
	using System.Security.Cryptography.X509Certificates;
	using System.Threading;
	using CalneTia.Common;
	using CalneTia.Settings;

	public class ConsoleTest
	{
		public static void RunDefaultTest()
		{
			RunTest("192.168.100.140", 444, "user", "<password>", true);
		}

		/// <summary>
		/// Connects through WebSocketConnector, saves object snapshots, then loops reading
		/// messages, appending each to a per-run log file and passing non-empty ones to
		/// EventParser; any exception ends the run and is logged.
		/// </summary>
		public static void RunTest(string serverIp, int httpServerPort, string userName, string password, bool isSecureConnectionEnabled)
		{
			// accept self-signed ssl certificate
			ServicePointManager.ServerCertificateValidationCallback += (sender, cert, chain, sslPolicyErrors) => true;
			// forcefully switch to TLS
			ServicePointManager.SecurityProtocol |= SecurityProtocolType.Tls;
			// Each |= adds a protocol to the already enabled set instead of replacing it, so TLS
			// 1.0, 1.1 and 1.2 all end up allowed.
			ServicePointManager.SecurityProtocol |= SecurityProtocolType.Tls11;
			ServicePointManager.SecurityProtocol |= SecurityProtocolType.Tls12;
			// Replaces the shared logger so that the AppLogger.Logger calls below write to the
			// console instead of a host logger.
			AppLogger.Logger = new ConsoleLogger();

			Console.WriteLine("Test Start");
			BiostarGeneralSettings settings = new BiostarGeneralSettings
			{
				ServerPath = serverIp,
				HttpServerPort = httpServerPort,

				IsSecureConnectionEnabled = isSecureConnectionEnabled,
				UserName = userName,
				Password = password,
			};

			try
			{
				WebSocketConnector eventReceiver = new WebSocketConnector(settings);
				// Computed once and reused for the message log and all four JSON dumps, so every
				// file from one run carries the same suffix.
				string datestr = DateTime.UtcNow.ToString("yyyy-MM-dd-HH_mm_ss");
				using (var writer = new StreamWriter($"Biostar2.Messages.{datestr}.log"))
				{
					// .Result blocks until connected; a failed task surfaces here as an
					// AggregateException, which the catch below logs.
					using (var session = eventReceiver.KeepConnectedAsync(CancellationToken.None).Result)
					{
						SaveObjectStates(settings, session, datestr);
						
						AppLogger.Logger.LogInfo("Received and parsed devices. Starting event loop.");
						while (true)
						{
							string message = session.ReceiveTextAsync(CancellationToken.None).Result;
							AppLogger.Logger.LogInfo($"Received message: \r\n {message}");

							// Flushing after each line keeps every received message on disk even
							// if a later receive throws and the loop is left by exception.
							writer.WriteLine(message);
							writer.Flush();

							// The message is written before this check, so an empty or null
							// message still adds a blank final line to the log before the loop
							// stops.
							if (string.IsNullOrEmpty(message))
							{
								break;
							}
							else
							{
								// The parse result is discarded; the call only exercises the
								// parser on live traffic.
								EventParser.TryParseEvent(message, out _);
							}
						}
					}
				}
				AppLogger.Logger.LogInfo("Closed bs Session");
			}
			catch(Exception ex)
			{
				AppLogger.Logger.LogException(ex, "Error in BiostarTestApp");
			}
		}

		/// <summary>
		/// Saves the raw JSON of four endpoints, then fetches the same four lists again through
		/// AccessControlDataClient and prints their counts, so raw and parsed results can be
		/// compared. The REST client gets both the base URL and the host of the open session.
		/// </summary>
		private static void SaveObjectStates(BiostarGeneralSettings settings, WebSocketClient session, string datestr)
		{
			var restService = new RestClient(settings.BaseHttpUrl, session.Host);

			var result = restService.SendRequestAsync("/api/devices").Result;
			File.WriteAllText($"Biostar2.devices.{datestr}.json", result);
			
			result = restService.SendRequestAsync("/api/device_groups").Result;
			File.WriteAllText($"Biostar2.device_groups.{datestr}.json", result);

			result = restService.SendRequestAsync("/api/doors").Result;
			File.WriteAllText($"Biostar2.doors.{datestr}.json", result);
			
			result = restService.SendRequestAsync("/api/door_groups").Result;
			File.WriteAllText($"Biostar2.door_groups.{datestr}.json", result);

			var objGetter = new AccessControlDataClient(restService);

			var devices = objGetter.GetDevicesAsync().Result;
			var devGroups = objGetter.GetDeviceGroupsAsync().Result;
			var doors = objGetter.GetDoorsAsync().Result;
			var doorGroups = objGetter.GetDoorGroupsAsync().Result;

			Console.WriteLine($"Parsed devices={devices.Count}, devGroups={devGroups.Count}, doors={doors.Count}, doorGroups={doorGroups.Count}");
		}
	}
}

namespace CalneTia.Settings
{
	using System;
	using System.Runtime.Serialization;

	[AlarusSerializable]
	[Serializable]
	public class BiostarGeneralSettings
	{
		private const string DefaultHostName = "127.0.0.1";

		private const int DefaultHttpServerPort = 80;

		private const string DefaultUserName = "admin";

		private const bool DefaultIsSecureConnectionEnabled = false;

		public string ServerPath
		{
			get { return this._serverPath; }
			set { this._serverPath = value; }
		}

		public int HttpServerPort
		{
			get { return this._httpServerPort; }
			set { this._httpServerPort = value; }
		}

		public string UserName
		{
			get { return this._userName; }
			set { this._userName = value; }
		}

		public string Password
		{
			get { return this._password; }
			set { this._password = value; }
		}

		public bool IsSecureConnectionEnabled
		{
			get { return this._isSecureConnectionEnabled; }
			set { this._isSecureConnectionEnabled = value; }
		}

		public string Host
		{
			get { return $"{ServerPath}:{HttpServerPort}"; }
		}

		public string BaseHttpUrl
		{
			get { return "http" + (IsSecureConnectionEnabled ? "s" : string.Empty) + "://" + Host; }
		}

		/// <summary>
		/// Returns true only when all five stored values match, compared with ordinal string
		/// equality; null returns false. This overload neither overrides object.Equals nor supplies
		/// GetHashCode.
		/// </summary>
		public bool Equals(BiostarGeneralSettings updatedSettings)
		{
			if(updatedSettings == null) return false;
			if (this.ServerPath != updatedSettings.ServerPath) return false;
			if(this.HttpServerPort != updatedSettings.HttpServerPort) return false;
			if (this.UserName != updatedSettings.UserName) return false;
			if(this.Password != updatedSettings.Password) return false;
			if (this.IsSecureConnectionEnabled != updatedSettings.IsSecureConnectionEnabled) return false;

			return true;
		}

		[OptionalField]
		private string _serverPath = DefaultHostName;

		[OptionalField]
		private int _httpServerPort = DefaultHttpServerPort;

		[OptionalField]
		private string _userName = DefaultUserName;

		[OptionalField]
		private string _password = string.Empty;

		[OptionalField]
		private bool _isSecureConnectionEnabled = DefaultIsSecureConnectionEnabled;
	}
}

namespace CalneTia.Settings.ChannelSettings
{
	using System;
	using System.Collections.Generic;
	using System.Diagnostics;

	[AlarusSerializable]
	[Serializable]
	public class BiostarChannelSettings
	{
		/// <summary>
		/// The setter accepts null and replaces the default empty instance created with the object.
		/// </summary>
		public EventReceivingSettings EventReceivingSettings
		{
			get
			{
				return this._eventReceivingSettings;
			}
			set
			{
				this._eventReceivingSettings = value;
			}
		}

		private EventReceivingSettings _eventReceivingSettings = new EventReceivingSettings();
	}

	/// <summary>
	/// Name and id pair for one monitored door or device; the debugger shows it as "Name Id".
	/// </summary>
	[AlarusSerializable]
	[Serializable]
	[DebuggerDisplay("{Name} {Id}")]
	public class BiostarMonitoringObject
	{
		private string _name;
		private string _id;

		public string Name
		{
			get { return _name; }
			set { _name = value; }
		}

		public string Id
		{
			get { return _id; }
			set { _id = value; }
		}
	}

	/// <summary>
	/// Both lists start empty and filtering starts disabled; the list setters accept any list,
	/// including null.
	/// </summary>
	[AlarusSerializable]
	[Serializable]
	public class EventReceivingSettings
	{
		private List<BiostarMonitoringObject> _doorMonitoringList = new List<BiostarMonitoringObject>();

		private List<BiostarMonitoringObject> _deviceMonitoringList = new List<BiostarMonitoringObject>();

		public List<BiostarMonitoringObject> DoorMonitoringList
		{
			get
			{
				return this._doorMonitoringList;
			}
			set
			{
				this._doorMonitoringList = value;
			}
		}

		public List<BiostarMonitoringObject> DeviceMonitoringList
		{
			get
			{
				return this._deviceMonitoringList;
			}
			set
			{
				this._deviceMonitoringList = value;
			}
		}

		private bool _isObjectFilteringEnabled;
		public bool IsObjectFilteringEnabled
		{
			get { return _isObjectFilteringEnabled; }
			set { _isObjectFilteringEnabled = value; }
		}
	}
}
/// <summary>
/// Wraps the underlying exception as the inner exception, together with a message.
/// </summary>
public class ResponseParseException : System.Exception
{
	public ResponseParseException(string message, System.Exception e) : base(message, e) {}
}
