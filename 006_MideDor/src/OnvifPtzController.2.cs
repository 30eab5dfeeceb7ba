/*
 * Connects the PTZ controller base to an ONVIF frame provider. ReadCapabilities must run first: it
 * creates and initializes the provider that the move, focus and preset calls use, and CleanUp
 * drops it again. GetPresetsNames reads the device presets and caches them as name/token pairs.
 * SetPresetPosition indexes that cache, so it depends on GetPresetsNames having run. Focus moves
 * turn autofocus off before moving, and the cached flag keeps that from being sent on every move.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Gardalor;
using Gardalor.RealTimeFrameProviding;
using Basic;
using Basic.NetLogging;
using Basic.Protocols.RtspRtp;
using Basic.Protocols.RtspRtp.Rtsp;
using Basic.Utils;
using Basic.Utils.Network;
using MideDor.OnvifPtz;

public class OnvifPtzController : PtzControllerBase
{
    /// <summary>
    /// Использовать только внешний порт (если он есть).
    /// </summary>
    private readonly bool _isUsingOnlyExternalPort;

    /// <summary>
    /// Pairs of display name (Key) and device preset token (Value), in the order of the names
    /// returned by GetPresetsNames; null until that method runs.
    /// </summary>
    private List<KeyValuePair<string, string>> _presets;

    private OnvifPtzFrameProvider _ptzProvider;

    /// <summary>
    /// Last autofocus state sent to or read from the device; only ReadCapabilities, SetAutoFocus
    /// and the focus moves change it.
    /// </summary>
    private bool _isAutoFocusOn;

    private readonly ConnectionParameters _conParams;

    public OnvifPtzController(ConnectionParameters conParams, bool isUsingOnlyExternalPort = false)
        : base(conParams)
    {
        NetworkAddressHelper.GetAddressPart(conParams.Address, AddressPart.Host, string.Empty);
        _conParams = conParams;
        _isUsingOnlyExternalPort = isUsingOnlyExternalPort;
    }

    /// <summary>
    /// Инициализация ptz контроллера.
    /// </summary>
    public override void ReadCapabilities()
    {
        // A fresh provider is built on every call, so calling this again replaces the previous
        // instance.
        _ptzProvider =
            new OnvifPtzFrameProvider(_conParams, null, false, _isUsingOnlyExternalPort);
        _ptzProvider.Initialize();

        PtzCapabilities2.ManualFocusSupports = _ptzProvider.SupportsFocusSpeed;
        // Autofocus support is judged from whether the device reports focus limits.
        PtzCapabilities2.AutoFocusSupports = _ptzProvider.SupportsFocusLimits;

        if (PtzCapabilities2.AutoFocusSupports)
        {
            // When autofocus is unsupported the flag stays false, so FocusNear and FocusFar never
            // send SetAutoFocus(false).
            _isAutoFocusOn = _ptzProvider.IsAutoFocus;
        }

        // These flags are set regardless of what the device reports.
        PtzCapabilities2.ZoomSupports = true;
        PtzCapabilities2.ContiniousZoomSupports = true;
        PtzCapabilities2.HomePositionSupports = true;
        PtzCapabilities2.ContiniousFocusSupports = true;
    }

    public override void CleanUp()
    {
        _ptzProvider = null;
    }

    public override string[] GetPresetsNames()
    {
        var presets = _ptzProvider.GetPresets();
        if (presets != null && presets.Length > 0)
        {
            _presets = new List<KeyValuePair<string, string>>(presets.Length);
            foreach (var preset in presets)
            {
                // Presets without a token are skipped and a missing name falls back to the token;
                // e.g. presets (A, t1), ("", t2), (X, "") give names ["A", "t2"].
                if (!string.IsNullOrEmpty(preset.token))
                {
                    var name = preset.Name;
                    if (string.IsNullOrEmpty(name))
                    {
                        name = preset.token;
                    }

                    _presets.Add(new KeyValuePair<string, string>(name, preset.token));
                }
            }

            var names = new string[_presets.Count];
            var count = 0;
            // Keys are copied in list order, so index i of the returned array matches _presets[i],
            // which SetPresetPosition relies on.
            _presets.ForEach(x => names[count++] = x.Key);
            return names;
        }

        // An empty list rather than null, so SetPresetPosition's Count check still works when the
        // device has no presets.
        _presets = new List<KeyValuePair<string, string>>();

        return new string[0];
    }

    /// <summary>
    /// Установить устройство в определенное положение в памяти
    /// </summary>
    /// <param name="positionNumber">номер положения в памяти</param>
    public override void SetPresetPosition(int positionNumber)
    {
        // Indices at or past the cached count are silently ignored; the index refers to the
        // filtered list, not the device's raw preset array.
        if (positionNumber < _presets.Count)
        {
            _ptzProvider.GotoPreset(_presets[positionNumber].Value);
        }
    }

    /// <summary>
    /// Установить устройство в домашнее положение в памяти.
    /// </summary>
    public override void MoveToHome()
    {
        _ptzProvider.GotoHome();
    }

    protected override void ResetPanTilt()
    {
        _ptzProvider.StopPtz(true, false);
    }

    protected override void ResetZoom()
    {
        _ptzProvider.StopPtz(false, true);
    }

    protected override void StopFocus()
    {
        _ptzProvider.StopFocus();
    }

    protected override void MovePanTilt(int panTiltSpeed, int zoomSpeed)
    {
        _ptzProvider.MovePanTilt(panTiltSpeed, zoomSpeed);
    }

    protected override void ZoomRelative(int panTiltStep)
    {
        _ptzProvider.MoveZoom(panTiltStep);
    }

    protected override void ZoomRelativeReverse(int panTiltStep)
    {
        // The reverse direction reuses MoveZoom with a negated step, so the sign alone selects the
        // direction.
        _ptzProvider.MoveZoom(-panTiltStep);
    }

    /// <summary>
    /// Отображает максимальный уровень масштабирования в абсолютных единицах.
    /// </summary>
    public override double GetMaxZoomFactor()
    {
        // No zoom factor is read from the device; -1 is returned in place of a value.
        return -1.0;
    }

    /// <summary>
    /// Отображает текущий уровень масштабирования в абсолютных единицах.
    /// </summary>
    public override double GetCurrentZoomFactor()
    {
        // Same as GetMaxZoomFactor: -1 instead of a device value.
        return -1.0;
    }

    public override void SetAutoFocus()
    {
        _ptzProvider.SetAutoFocus(true);
        _isAutoFocusOn = true;
    }

    protected override void FocusNear(int speed)
    {
        // Only the first manual move after autofocus was on sends SetAutoFocus(false); later moves
        // skip it until SetAutoFocus sets the flag again.
        if (_isAutoFocusOn)
        {
            _isAutoFocusOn = false;
            _ptzProvider.SetAutoFocus(false);
        }

        _ptzProvider.MoveFocus(speed);
    }

    protected override void FocusFar(int speed)
    {
        if (_isAutoFocusOn)
        {
            _isAutoFocusOn = false;
            _ptzProvider.SetAutoFocus(false);
        }

        // Far uses the negated speed, near the positive one, so the provider's sign chooses the
        // direction.
        _ptzProvider.MoveFocus(-speed);
    }
}
