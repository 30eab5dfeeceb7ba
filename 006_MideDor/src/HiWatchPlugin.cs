/*
 * Describes a plugin with two device models, a recorder and a camera, each with a fixed GUID and
 * display name. The static constructor puts both into a lookup table and registers each with
 * DeviceTypeRegistry. Initialize then registers the recorder and the camera with the host, reading
 * names from that table. A separate small class pairs a byte-array callback with a channel byte.
 */
using System;
using System.Collections.Generic;

public class HiWatchPlugin : Gardalor.IPlugin
{
    private const string VendorName = "HiWatch";

    private const string RecorderModelId = "026FB1E6-6E14-4680-830A-8C7FA8C4EC13"; //NVR DS-Series

    private const string CameraModelId = "F44C792C-649D-438F-A9B3-9548E882B44B"; //DS-Ixxx

    /// <summary>
    /// Dictionary.Add throws on a duplicate key, so the two model GUID constants must stay
    /// distinct.
    /// </summary>
    private static readonly Dictionary<Guid, string> ModelNames;

    /// <summary>
    /// Runs once, before the type is first used, so both models are registered before Initialize
    /// can run.
    /// </summary>
    static HiWatchPlugin()
    {
        ModelNames = new Dictionary<Guid, string>();
        ModelNames.Add(new Guid(RecorderModelId), "NVR DS-Series");
        ModelNames.Add(new Guid(CameraModelId), "DS-Ixxx");
        foreach (var key in ModelNames.Keys)
        {
            DeviceTypeRegistry.RegisterModel(key, ModelNames[key]);
        }
    }

    public Guid Id
    {
        get
        {
            // Parses the same constant on every get, so the value never changes.
            return new Guid("658C9FF8-307E-47FB-A6BF-7524A4A7159C");
        }
    }

    public string Name
    {
        get
        {
            return VendorName;
        }
    }

    public string Description
    {
        get
        {
            return string.Empty;
        }
    }

    public void Initialize(Gardalor.IPluginHost host)
    {
        RegisterRecorders(host);

        RegisterCameras(host);
    }

    private static void RegisterCameras(Gardalor.IPluginHost host)
    {
        Guid id = new Guid(CameraModelId);
        // The lookup reuses the same constant as the static constructor, so the key is always
        // present.
        CameraRegistrar.RegisterCameraDevice(host, id, VendorName, ModelNames[id], null, null);
    }

    private static void RegisterRecorders(Gardalor.IPluginHost host)
    {
        Guid id = new Guid(RecorderModelId);
        DeviceTypeRegistration.Register(host, id, VendorName, ModelNames[id], null, null);
    }
}

public class FrameCallbackHolder2
{
    public Action<byte[], byte> Callback;
    /// <summary>
    /// Kept alongside Callback so that one object holds both values.
    /// </summary>
    public byte Channel;

    public FrameCallbackHolder2(Action<byte[], byte> callback, byte channel)
    {
        Callback = callback;
        Channel = channel;
    }
}
