/*
 * Plugin entry point that registers one camera model. The static constructor fills a map from the
 * model Guid to its type name "VCI" and registers every entry with DeviceTypeRegistry, once,
 * before the class is first used. Initialize then routes logging to the host's camera log manager
 * and creates the host-side device-type registration for that same Guid.
 */
using System;
using System.Collections.Generic;
using Gardalor;

public class BolidPlugin : IPlugin
{
	#region Constants

	private const string PLUGIN_NAME = "Bolid";
	private const string CAMERA_ID_1 = "48E7568F-B1CD-4447-B1FC-A22BF6E9C285";

	#endregion Constants

	#region Fields

	private readonly static Dictionary<Guid, string> _cameraIdTypeMap;

	#endregion Fields

	#region Constructors

	static BolidPlugin()
	{
		_cameraIdTypeMap = new Dictionary<Guid, string>();
		_cameraIdTypeMap.Add(new Guid(CAMERA_ID_1), "VCI");
		foreach (Guid id in _cameraIdTypeMap.Keys)
		{
			DeviceTypeRegistry.RegisterModel(id, _cameraIdTypeMap[id]);
		}
	}

	#endregion Constructors

	#region Properties

	#region IPlugin Members

	public Guid Id
	{
		get
		{
			// A new Guid is built on each call, but always from the same fixed value, so the
			// plugin identity stays stable.
			return new Guid("680DB30D-77F9-48F4-B81C-5655330B8BE5");
		}
	}

	public string Name
	{
		get
		{
			return PLUGIN_NAME;
		}
	}

	#endregion

	public string Vendor
	{
		get
		{
			return "Macroscop";
		}
	}

	#endregion Properties

	#region Methods

	#region IPlugin Members

	public void Initialize(IPluginHost host)
	{
		LogFacade.LogManager = host.GetCamerasLogManager();
		//Устройства
		RegisterCamera(host);
	}

	#endregion

	private void RegisterCamera(IPluginHost host)
	{
		Guid id = new Guid(CAMERA_ID_1);
		// The map lookup cannot miss here because the static constructor always adds CAMERA_ID_1
		// before any instance method runs.
		CameraRegistration.CreateDevTypeRegistration(host, id, _cameraIdTypeMap[id], PLUGIN_NAME, false);
	}

	#endregion Methods
}
