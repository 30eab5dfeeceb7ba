/*
 * Builds the addresses of the ONVIF services from a fixed host and scheme, a changeable port and
 * one path per service. Every port or path setter calls UpdateEndpoints, which rebuilds all nine
 * addresses, so the read-only endpoint properties always match the latest values. The device path
 * falls back to "/onvif/device_service". The events endpoint stays null until its path is set. All
 * other endpoints are built even with no path, giving an address of only scheme, host and port.
 */
using System.Globalization;
using System.Net;
using System.ServiceModel;

internal class OnvifEndpoints
{
	public int Port
	{
		get { return _port; }
		set
		{
			_port = value;
			UpdateEndpoints();
		}
	}


	public string DeviceServicePath
	{
		get { return _deviceServicePath; }
		set
		{
			_deviceServicePath = value;
			UpdateEndpoints();
		}
	}


	public string MediaServicePath
	{
		get { return _mediaServicePath; }
		set
		{
			_mediaServicePath = value;
			UpdateEndpoints();
		}
	}


	public string PtzServicePath
	{
		get { return _ptzServicePath; }
		set
		{
			_ptzServicePath = value;
			UpdateEndpoints();
		}
	}


	public string ImagingServicePath
	{
		get { return _imagingServicePath; }
		set
		{
			_imagingServicePath = value;
			UpdateEndpoints();
		}
	}


	public string EventsServicePath
	{
		get { return _eventsServicePath; }
		set
		{
			_eventsServicePath = value;
			UpdateEndpoints();
		}
	}


	public string AnalyticsServicePath
	{
		get { return _analyticsServicePath; }
		set
		{
			_analyticsServicePath = value;
			UpdateEndpoints();
		}
	}


	public string DeviceIoServicePath
	{
		get { return _deviceIoServicePath; }
		set
		{
			_deviceIoServicePath = value;
			UpdateEndpoints();
		}
	}


	public string RecordingServicePath
	{
		get { return _recordingServicePath; }
		set
		{
			_recordingServicePath = value;
			UpdateEndpoints();
		}
	}


	public string ReplayServicePath
	{
		get { return _replayServicePath; }
		set
		{
			_replayServicePath = value;
			UpdateEndpoints();
		}
	}


	public EndpointAddress DeviceEndpoint
	{
		get { return _deviceEndpoint; }
		private set { _deviceEndpoint = value; }
	}


	public EndpointAddress MediaEndpoint
	{
		get { return _mediaEndpoint; }
		private set { _mediaEndpoint = value; }
	}


	public EndpointAddress PtzEndpoint
	{
		get { return _ptzEndpoint; }
		private set { _ptzEndpoint = value; }
	}


	public EndpointAddress ImagingEndpoint
	{
		get { return _imagingEndpoint; }
		private set { _imagingEndpoint = value; }
	}


	public EndpointAddress EventsEndpoint
	{
		get { return _eventsEndpoint; }
		private set { _eventsEndpoint = value; }
	}


	public EndpointAddress AnalyticsEndpoint
	{
		get { return _analyticsEndpoint; }
		private set { _analyticsEndpoint = value; }
	}


	public EndpointAddress DeviceIoEndpoint
	{
		get { return _deviceIoEndpoint; }
		private set { _deviceIoEndpoint = value; }
	}


	public EndpointAddress RecordingEndpoint
	{
		get { return _recordingEndpoint; }
		private set { _recordingEndpoint = value; }
	}


	public EndpointAddress ReplayEndpoint
	{
		get { return _replayEndpoint; }
		private set { _replayEndpoint = value; }
	}

	private readonly string _host;
	private int _port;
	private readonly bool _useHttps;

	private string _deviceServicePath;
	private string _mediaServicePath;
	private string _ptzServicePath;
	private string _imagingServicePath;
	private string _eventsServicePath;
	private string _analyticsServicePath;
	private string _deviceIoServicePath;
	private string _recordingServicePath;
	private string _replayServicePath;

	private EndpointAddress _deviceEndpoint;
	private EndpointAddress _mediaEndpoint;
	private EndpointAddress _ptzEndpoint;
	private EndpointAddress _imagingEndpoint;
	private EndpointAddress _eventsEndpoint;
	private EndpointAddress _analyticsEndpoint;
	private EndpointAddress _deviceIoEndpoint;
	private EndpointAddress _recordingEndpoint;
	private EndpointAddress _replayEndpoint;


	public OnvifEndpoints(string host, int port, bool useHttps = false)
	{
		// ServicePointManager is process-wide, so this turns off the HTTP Expect: 100-Continue
		// handshake for every request in the process, not just for this instance's endpoints.
		System.Net.ServicePointManager.Expect100Continue = false;
		_host = host;
		_port = port;
		_useHttps = useHttps;
		// All paths are still null here, so only the device endpoint gets a real service path.
		// Every other endpoint is the bare host address, and EventsEndpoint is null.
		UpdateEndpoints();
	}


	/// <summary>
	/// Each call rebuilds all nine endpoints, even when only one input changed. Setting several
	/// paths in a row therefore rebuilds everything each time, and the final state depends only on
	/// the last values.
	/// </summary>
	private void UpdateEndpoints()
	{
		string devicePath = string.IsNullOrEmpty(_deviceServicePath)
			? "/onvif/device_service"
			: _deviceServicePath;
		DeviceEndpoint = new EndpointAddress(BuildUri(devicePath));
		MediaEndpoint =
			new EndpointAddress(BuildUri(_mediaServicePath));
		PtzEndpoint =
			new EndpointAddress(BuildUri(_ptzServicePath));
		ImagingEndpoint =
			new EndpointAddress(BuildUri(_imagingServicePath));
		EventsEndpoint = CreateOptionalEndpoint(_eventsServicePath);
		AnalyticsEndpoint =
			new EndpointAddress(BuildUri(_analyticsServicePath));
		DeviceIoEndpoint =
			new EndpointAddress(BuildUri(_deviceIoServicePath));
		RecordingEndpoint =
			new EndpointAddress(BuildUri(_recordingServicePath));
		ReplayEndpoint =
			new EndpointAddress(BuildUri(_replayServicePath));
	}


	/// <summary>
	/// Returns defaultEndpoint, which is null as used by UpdateEndpoints, for a null or empty path.
	/// Callers must handle a null EventsEndpoint.
	/// </summary>
	private EndpointAddress CreateOptionalEndpoint(string path, EndpointAddress defaultEndpoint = null)
	{
		if (string.IsNullOrEmpty(path))
		{
			return defaultEndpoint;
		}
		return new EndpointAddress(BuildUri(path));
	}


	private string BuildUri(string path)
	{
		string scheme = _useHttps ? "https" : "http";
		string portPart = _port != 0
			? ":" + _port.ToString(CultureInfo.InvariantCulture)
			: string.Empty;
		return string.Format("{0}://{1}{2}{3}", scheme, _host, portPart, path);
	}


	/// <summary>
	/// This is a shallow field copy, so the endpoint objects are shared at first. Any setter on the
	/// clone assigns new endpoint references to the clone only and leaves the source unchanged.
	/// </summary>
	public OnvifEndpoints Clone()
	{
		return (OnvifEndpoints) MemberwiseClone();
	}
}
