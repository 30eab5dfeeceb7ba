/*
 * Routes PTZ controller operations to an OnvifPtzFrameProvider that Reinitialization creates and
 * CleanUp discards. Every other call therefore needs Reinitialization to have run and CleanUp not
 * yet to have run. GetPresetsNames caches presets as name/token pairs, and SetPresetPosition maps
 * an index into that cache. A flag mirrors the auto-focus state so that the first manual focus
 * move switches auto-focus off once.
 */
using System;
using System.Collections.Generic;
using Gardalor;
using Gardalor.IpDevices;
using Gardalor.RealTimeFrameProviding;
using Basic.Utils.Network;
using MideDor.OnvifPtz;

public class OnvifPtzController : PtzControllerBase
{
    private readonly bool isUsingOnlyExternalPort;
    private List<KeyValuePair<string, string>> presetsNames;
    private OnvifPtzFrameProvider ptzSupport;
    private bool AutoFocusWasEnabled;
    private readonly ConnectionParameters conParams;

    public OnvifPtzController(ConnectionParameters conParams, bool isUsingOnlyExternalPort = false) : base(conParams)
    {
        NetworkAddressHelper.GetAddressPart(conParams.Address, AddressPart.Host, string.Empty);
        this.conParams = conParams;
        this.isUsingOnlyExternalPort = isUsingOnlyExternalPort;
    }

    public override void Reinitialization()
    {
        // A new provider is created on every reinitialization, replacing any earlier one, and it
        // carries the external-port flag given to the constructor.
        ptzSupport = new OnvifPtzFrameProvider(conParams, null, false, isUsingOnlyExternalPort);
        ptzSupport.Initialize();
        // Manual focus is offered when the device supports focus speed, and auto focus when it
        // supports focus limits.
        Capabilities.ManualFocusSupports = ptzSupport.SupportsFocusSpeed;
        Capabilities.AutoFocusSupports = ptzSupport.SupportsFocusLimits;
        if (Capabilities.AutoFocusSupports)
        {
            // Seeds the flag from the device, so a later manual focus move knows whether to turn
            // auto-focus off. Without auto-focus support the flag keeps its previous value.
            AutoFocusWasEnabled = ptzSupport.IsAutoFocus;
        }
        Capabilities.ZoomSupports = true;
        Capabilities.ContiniousZoomSupports = true;
        Capabilities.HomePositionSupports = true;
        Capabilities.ContiniousFocusSupports = true;
    }

    public override void CleanUp()
    {
        ptzSupport = null;
    }

    public override string[] GetPresetsNames()
    {
        PTZPreset[] presets = ptzSupport.GetPresets();
        // On a null or empty result the cache is reset to empty, so SetPresetPosition then does
        // nothing for any non-negative index.
        if (presets == null || presets.Length == 0)
        {
            this.presetsNames = new List<KeyValuePair<string, string>>();
            return new string[0];
        }

        this.presetsNames = new List<KeyValuePair<string, string>>(presets.Length);
        foreach (PTZPreset preset in presets)
        {
            // Presets without a token are dropped, and a missing name falls back to the token. For
            // example, presets {token A, no name} and {no token, name X} yield the single entry
            // A→A, so indices count only kept entries.
            if (!string.IsNullOrEmpty(preset.token))
            {
                string name = preset.Name;
                if (string.IsNullOrEmpty(name))
                {
                    name = preset.token;
                }
                this.presetsNames.Add(new KeyValuePair<string, string>(name, preset.token));
            }
        }

        var presetsNames = new string[this.presetsNames.Count];
        int index = 0;
        // The names are returned in cache order, so index i here matches presetsNames[i] in
        // SetPresetPosition.
        this.presetsNames.ForEach(x => presetsNames[index++] = x.Key);
        return presetsNames;
    }

    public override void SetPresetPosition(int index)
    {
        // Indices refer to the list built by the last GetPresetsNames call; an index at or past
        // its count is ignored.
        if (index < presetsNames.Count)
        {
            ptzSupport.GotoPreset(presetsNames[index].Value);
        }
    }

    public override void MoveToHome()
    {
        ptzSupport.GotoHome();
    }

    protected override void ResetPanTilt()
    {
        // The two flags select what stops: pan and tilt, or zoom.
        ptzSupport.StopPtz(true, false);
    }
    protected override void ResetFocus()
    {
        ptzSupport.StopFocus();
    }

    protected override void ResetZoom()
    {
        // Stops zoom only, leaving pan and tilt as they are.
        ptzSupport.StopPtz(false, true);
    }

    protected override void MoveContinuous(int x, int y)
    {
        ptzSupport.MovePanTilt(x, y);
    }

    protected override void ZoomInContinuous(int speed)
    {
        ptzSupport.MoveZoom(speed);
    }

    protected override void ZoomOutContinuous(int speed)
    {
        // Zoom out reuses MoveZoom with the speed negated; for example, speed 5 is sent as -5.
        ptzSupport.MoveZoom(-speed);
    }

    public override double GetMaxZoomFactor()
    {
        return -1;
    }

    public override double GetCurrentZoomFactor()
    {
        return -1;
    }

    public override void SetAutoFocus()
    {
        ptzSupport.SetAutoFocus(true);
        AutoFocusWasEnabled = true;
    }

    protected override void FocusNearContinuous(int speed)
    {
        // Auto-focus is switched off only on the first manual move after it was on. The flag is
        // cleared, so later moves skip that device call until SetAutoFocus runs again.
        if (AutoFocusWasEnabled)
        {
            AutoFocusWasEnabled = false;
            ptzSupport.SetAutoFocus(false);
        }
        ptzSupport.MoveFocus(speed);
    }

    protected override void FocusFarContinuous(int speed)
    {
        if (AutoFocusWasEnabled)
        {
            AutoFocusWasEnabled = false;
            ptzSupport.SetAutoFocus(false);
        }
        // Far focus sends the negated speed, mirroring FocusNearContinuous.
        ptzSupport.MoveFocus(-speed);
    }
}
