/*
 * Adapts ONVIF-style camera control to the host's device base classes. OnvifPtzController does all
 * PTZ, preset and focus work through one OnvifPtzFocusProvider. ConfigureCapabilities creates that
 * provider, so it must run before any other call, and CleanUp releases it. Flags record which
 * continuous motions have started, so Stop sends only the matching stop commands. OnvifRtspStream
 * supplies a default port and a profile path, and OnvifPtzAdapter passes its calls on to a relay
 * output controller.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Gardalor.Config;
using Gardalor.RealTimeFrameProviding;
using Gardalor.IpDevices;
using Gardalor.IpDevices.Registration;
using Gardalor.IpDevices.NetworkPorts;

using MacroscopSDK;

public class OnvifPtzController : PtzDeviceBase
{
    /// <summary>
    /// Display name to preset token, kept in the order of the names array returned, so an index
    /// from that array selects the token.
    /// </summary>
    private List<KeyValuePair<string, string>> presetTokens;
    private OnvifPtzFocusProvider ws;
    private bool autoFocusMode;
    private bool continiousFocusStarted;
    private bool continiousMoveStarted;
    private bool continiousZoomStarted;
    private readonly Gardalor.RealTimeFrameProviding.ConnectionParameters conParams;

    public OnvifPtzController(Gardalor.RealTimeFrameProviding.ConnectionParameters conParams) : base(conParams)
    {
        NetworkAddressHelper.GetAddressPart(conParams.Address, Basic.Utils.Network.AddressPart.Host, string.Empty);
        this.conParams = conParams;
    }

    /// <summary>
    /// Every other member uses ws, so a call made before this method or after CleanUp throws
    /// NullReferenceException.
    /// </summary>
    public override void ConfigureCapabilities()
    {
        ws = new OnvifPtzFocusProvider(conParams, null, false);
        ws.LoadFocusCapabilities();
        // Manual focus follows speed support and autofocus follows limit support; autoFocusMode is
        // read only when autofocus exists, otherwise it stays false.
        adapterInfo.ManualFocusSupports = ws.HasFocusSpeed;
        adapterInfo.AutoFocusSupports = ws.HasFocusLimits;
        if (adapterInfo.AutoFocusSupports)
        {
            autoFocusMode = ws.IsAutoFocusEnabled;
        }
        // These four capabilities are reported as true without querying the device.
        adapterInfo.ZoomSupports = true;
        adapterInfo.ContiniousZoomSupports = true;
        adapterInfo.HomePositionSupports = true;
        adapterInfo.ContiniousFocusSupports = true;
    }

    public override void CleanUp()
    {
        ws = null;
    }

    //  PTZ  //

    public override string[] GetPresetsNames()
    {
        // Presets with an empty token are skipped, and an empty name falls back to the token. For
        // example, {token "1", name ""} and {token "", name "X"} yield just ["1"].
        MideDor.OnvifPtz.PTZPreset[] presets = ws.GetPresets();
        if (presets != null && presets.Length > 0)
        {
            presetTokens = new List<KeyValuePair<string, string>>(presets.Length);
            foreach (MideDor.OnvifPtz.PTZPreset preset in presets)
            {
                if (!String.IsNullOrEmpty(preset.token))
                {
                    string name = preset.Name;
                    if (String.IsNullOrEmpty(name))
                    {
                        name = preset.token;
                    }
                    presetTokens.Add(new KeyValuePair<string, string>(name, preset.token));
                }
            }
            string[] r = new string[presetTokens.Count];
            int i = 0;
            // The captured counter fills the array in list order, which keeps names aligned with
            // presetTokens indices.
            presetTokens.ForEach(p => r[i++] = p.Key);
            return r;
        }
        else
        {
            // The list is reset to empty rather than null, so a later SetPresetPosition does
            // nothing instead of failing.
            presetTokens = new List<KeyValuePair<string, string>>();
            return new string[0];
        }
    }

    /// <summary>
    /// Relies on GetPresetsNames having built presetTokens; an index at or above Count is ignored.
    /// </summary>
    public override void SetPresetPosition(int index)
    {
        if (index < presetTokens.Count)
        {
            ws.GotoPreset(presetTokens[index].Value);
        }
    }

    public override void GoHome()
    {
        ws.GoToHomePosition();
    }

    /// <summary>
    /// Focus and pan/zoom stop through separate commands, and each is sent only if its motion
    /// started; pan and zoom share the single ws.Stop.
    /// </summary>
    public override void Stop()
    {
        if (continiousFocusStarted)
        {
            continiousFocusStarted = false;
            ws.StopFocus();
        }
        if (continiousMoveStarted || continiousZoomStarted)
        {
            continiousMoveStarted = false;
            continiousZoomStarted = false;
            ws.Stop();
        }
    }

    public override void ContiniousMove(int x, int y)
    {
        continiousMoveStarted = true;
        ws.ContinuousPanTilt(x, y);
    }

    public override void ContiniousZoomIn(int c)
    {
        continiousZoomStarted = true;
        ws.ContinuousZoom(c);
    }

    /// <summary>
    /// Zoom-out reuses ContinuousZoom with the speed negated, so c=5 sends -5.
    /// </summary>
    public override void ContiniousZoomOut(int c)
    {
        continiousZoomStarted = true;
        ws.ContinuousZoom(-c);
    }

    public override double GetMaxZoomFactor()
    {
        // Both zoom-factor getters return -1 rather than a measured value.
        return -1;
    }

    public override double GetCurrentZoomFactor()
    {
        return -1;
    }

    //  Focus  //

    public override void SetAutoFocus()
    {
        ws.SetAutoFocus(true);
        autoFocusMode = true;
    }

    /// <summary>
    /// Autofocus is switched off only on the first manual step; the mode flag stops repeated
    /// SetAutoFocus(false) calls. Far sends +c and near sends -c.
    /// </summary>
    public override void ContiniousFocusFar(int c)
    {
        if (autoFocusMode)
        {
            autoFocusMode = false;
            ws.SetAutoFocus(false);
        }
        continiousFocusStarted = true;
        ws.StartContiniousFocus(c);
    }

    public override void ContiniousFocusNear(int c)
    {
        if (autoFocusMode)
        {
            autoFocusMode = false;
            ws.SetAutoFocus(false);
        }
        continiousFocusStarted = true;
        ws.StartContiniousFocus(-c);
    }
}


public class OnvifRtspStream : CameraStreamBase
{
    /// <summary>
    /// Returned through GetDefaultPort as the default RTSP port.
    /// </summary>
    public const int DefaultPort = 10554;

    public OnvifRtspStream(Gardalor.RealTimeFrameProviding.ConnectionParameters conParams, SubStreamParameters subParams)
        : base(conParams, subParams)
    {
        DynacolorStreamConfig.SetMulticastSupport(true);
    }

    protected override int GetDefaultPort()
    {
        return DefaultPort;
    }

    protected override string BuildStreamPath()
    {
        // A Main stream gives "/rtsp/unicast/DefaultProfile-01", and any other stream type gives
        // "-02".
        int r = (subParams.StreamType == Gardalor.StreamTypes.Main) ? 1 : 2;
        return string.Format("/rtsp/unicast/DefaultProfile-0{0}", r);
    }
}

public class OnvifPtzAdapter : IoDeviceBase
{
    private readonly RelayOutputController relayController;

    public OnvifPtzAdapter(Gardalor.RealTimeFrameProviding.ConnectionParameters conParams)
        : base(conParams)
    {
        relayController = new RelayOutputController(conParams);
    }

    public override void ConfigureCapabilities()
    {
        // Loads the I/O information that the later relay calls use.
        relayController.LoadIoInfo();
    }

    public override void MoveContinuous(int x, int y)
    {
        // The x and y values are passed to the relay controller unchanged.
        relayController.SetRelayState(x, y);
    }
}
