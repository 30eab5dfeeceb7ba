/*
 * Drives a network camera's pan, tilt, zoom, focus and presets through the ONVIF PTZ, media and
 * imaging services. Initialize must run before any other command: it loads capabilities, picks a
 * media profile and its PTZ configuration, then probes the imaging service for focus speed and
 * autofocus support. Later PTZ calls are addressed by the chosen profile's token and imaging calls
 * by its video source token, so they depend on the state set up by Initialize. Every device
 * request goes through RequestExecutor.ExecuteWithRetry with a delegate that opens a short-lived
 * service client in a using block. Caller speeds are given as integers and scaled into ONVIF speed
 * values before sending.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;

using Gardalor.RealTimeFrameProviding;

using MideDor.DevCon.Onvif.Exceptions;

using Profile = Gardalor.ClientServer.Onvif.ServiceReferences.Schema.Profile;
using PTZConfiguration = MideDor.OnvifPtz.PTZConfiguration;
using PTZPreset = MideDor.OnvifPtz.PTZPreset;
using PTZSpeed = MideDor.OnvifPtz.PTZSpeed;
using Vector1D = MideDor.OnvifPtz.Vector1D;
using Vector2D = MideDor.OnvifPtz.Vector2D;
using AutoFocusMode = MideDor.OnvifImaging.AutoFocusMode;
using ContinuousFocus = MideDor.OnvifImaging.ContinuousFocus;
using FloatRange = Gardalor.ClientServer.Onvif.ServiceReferences.Schema.FloatRange;
using OnvifDeviceContext = OnvifClientFactory;
using FocusMove = MideDor.OnvifImaging.FocusMove;
using ImagingSettings20 = MideDor.OnvifImaging.ImagingSettings20;
using MoveOptions20 = MideDor.OnvifImaging.MoveOptions20;

class OnvifPtzFrameProvider : OnvifCameraBase
{
    /// <summary>
    /// Set by ProcessProfilesAndConfigurations and null until then; its token addresses PTZ
    /// requests and its VideoSourceConfiguration.SourceToken addresses imaging requests.
    /// </summary>
    private Profile _chosenProfile = null;
    /// <summary>
    /// Supplies the default speed, timeout and velocity spaces for moves. It is never null after
    /// profile processing, because an empty PTZConfiguration is substituted whenever none is
    /// obtained.
    /// </summary>
    private PTZConfiguration _ptzConf = null;
    private bool _isFocusContinuousSupported = false;
    private bool _isAutoFocusModeSupported = false;
    private bool _isAutoFocus = false;

    /// <summary>
    /// Target range for focus speed mapping, kept at -1..1 unless the device reports its own
    /// continuous focus speed range.
    /// </summary>
    private FloatRange _lastOnvifFocusSpeedRange =
        new FloatRange
        {
            Max = 1f,
            Min = -1f
        };


    public bool SupportsFocusSpeed => _isFocusContinuousSupported;
    public bool SupportsFocusLimits => _isAutoFocusModeSupported;
    public bool IsAutoFocus => _isAutoFocus;

    public OnvifPtzFrameProvider(ConnectionParameters conParams, SubStreamParameters[] subParams, bool isAlternativeStream, bool isUsingOnlyExternalPort)
        : base(conParams, subParams, isAlternativeStream, isUsingOnlyExternalPort)
    {
    }

    /// <summary>
    /// LoadProfiles must come before GetPtzFocusSupport because the imaging probes read
    /// _chosenProfile. Profile errors propagate out of Initialize, while focus probe errors are
    /// only logged.
    /// </summary>
    public void Initialize()
    {
        LoadCapabilities();
        LoadProfiles();
        GetPtzFocusSupport();
    }


    private void GetPtzFocusSupport()
    {
        try
        {
            ImagingSettings20 settings;
            MoveOptions20 moveOptions;

            // The && chain short-circuits, so move options are requested only after settings
            // arrive, and every flag stays false if any step fails.
            if (Addresses.DeviceEndpoint != null &&
                TryGetImagingSettings(out settings) &&
                TryGetMoveOptions(out moveOptions) &&
                settings.Focus != null)
            {
                // Continuous focus is offered only when the device has a default focus speed and
                // also reports a continuous speed range. That reported range then replaces the
                // -1..1 default.
                if (settings.Focus.DefaultSpeedSpecified)
                {
                    if (moveOptions.Continuous?.Speed != null)
                    {
                        _lastOnvifFocusSpeedRange = moveOptions.Continuous.Speed;
                        _isFocusContinuousSupported = true;
                    }
                }

                // Both focus limits must be present before autofocus switching is offered. The
                // current mode is read here and updated by SetAutoFocus.
                if (settings.Focus.FarLimitSpecified && settings.Focus.NearLimitSpecified)
                {
                    _isAutoFocusModeSupported = true;
                    _isAutoFocus = settings.Focus.AutoFocusMode == AutoFocusMode.AUTO;
                }
            }
        }
        catch (Exception ex)
        {
            // Swallowing the exception leaves focus unsupported without failing Initialize.
            Logger.LogError2(ex, "Can't get focus support for ONVIF client");
        }
    }

    /// <summary>
    /// Converts the 1-based ChannelNum into a zero-based video source index and returns the first
    /// configuration whose token equals that source's token. For example, ChannelNum 2 uses
    /// videoSources[1]. Null entries never match, because of the ?. operator. It throws
    /// OnvifException when the channel is past the end or nothing matches.
    /// </summary>
    protected PTZConfiguration SelectChannelPtzConfiguration(IEnumerable<PTZConfiguration> configurations)
    {
        int channelNum = ConParams.ChannelNum - 1;
        var videoSources = GetVideoSources();

        if (channelNum >= videoSources.Length)
        {
            throw new OnvifException("Не найден подходящий VideoSource под заданный канал");
        }

        string videoSourceToken = videoSources.ElementAt(channelNum).token;

        foreach (var el in configurations)
        {
            if (el?.token == videoSourceToken)
            {
                return el;
            }
        }

        throw new OnvifException("Не найдена подходящая конфигурация PTZ под заданный канал");
    }

    /// <summary>
    /// On multi-channel servers the profiles are first narrowed to the configured channel, and an
    /// empty set throws. Afterwards both _chosenProfile and _ptzConf are set.
    /// </summary>
    private void ProcessProfilesAndConfigurations(IEnumerable<Profile> profiles)
    {
        var preferableProfiles = ConParams.IsMultiChannelServer ? FilterProfilesByChannel(profiles) : profiles;

        if (!preferableProfiles.Any())
        {
            throw new OnvifException("Не найден подходящий профиль под PTZ");
        }

        // A profile that already carries a PTZ configuration with a non-empty token is preferred,
        // since it needs nothing attached.
        _chosenProfile = preferableProfiles.FirstOrDefault(x => x.PTZConfiguration != null &&
                                                                !string.IsNullOrEmpty(x.PTZConfiguration.token));

        // Fallback path: the first profile is used. If no configurations can be fetched, an empty
        // one is kept and nothing is attached. Otherwise the channel's configuration, or simply
        // the first one, is attached to the profile, and a failed attach throws.
        if (_chosenProfile == null)
        {
            _chosenProfile = preferableProfiles.First();

            if (!TryGetPtzConfigurations(out PTZConfiguration[] configurations))
            {
                _ptzConf = new PTZConfiguration();
            }
            else
            {
                _ptzConf = ConParams.IsMultiChannelServer ? SelectChannelPtzConfiguration(configurations)
                                                          : configurations[0];

                if (!AttachPtzConfiguration())
                {
                    throw new OnvifException("Не удалось прикрепить PTZ-конфигурацию к профилю");
                }
            }
        }
        else
        {
            // GetPtzConfiguration returns null when no request succeeds, and the empty
            // configuration is used in that case.
            _ptzConf = GetPtzConfiguration(_chosenProfile.PTZConfiguration.token) ?? new PTZConfiguration();
        }

        // The timeout is an xs:duration string. For example, "PT5S" parses to 5 seconds, which is
        // under 10, so it is cleared, while "PT30S" is kept. A cleared timeout is passed to
        // ContinuousMove as null.
        if (!string.IsNullOrEmpty(_ptzConf.DefaultPTZTimeout))
        {
            try
            {
                // sometimes timeout is 0 so we need convert string to timespan
                // and compare with the minimal timeout of 10 seconds
                if (XmlConvert.ToTimeSpan(_ptzConf.DefaultPTZTimeout).TotalSeconds < 10d)
                {
                    _ptzConf.DefaultPTZTimeout = null;
                }
            }
            catch (FormatException ex)
            {
                Logger.LogError2(ex, $"Ошибка при парсинге таймаута PTZ, исходная строка: {_ptzConf.DefaultPTZTimeout}");
                // An unparseable duration is cleared in the same way, so move commands never send
                // it.
                _ptzConf.DefaultPTZTimeout = null;
            }
        }
    }

    /// <summary>
    /// Throws when the profile request fails, so ProcessProfilesAndConfigurations only runs with
    /// the result of a completed request.
    /// </summary>
    protected void LoadProfiles()
    {
        Profile[] profiles = null;

        if (!RequestExecutor.ExecuteWithRetry(client => { using (var mediaClient = client.CreateMediaClient()) { profiles = mediaClient.GetProfiles(); } }))
        {
            throw new OnvifException("Не удалось получить профили устройства");
        }

        ProcessProfilesAndConfigurations(profiles);
    }

    /// <summary>
    /// A null or empty list is raised as an exception inside the delegate, so ExecuteWithRetry
    /// handles it like any other failed request. When true is returned, the array has at least one
    /// element, which is what configurations[0] in ProcessProfilesAndConfigurations relies on.
    /// </summary>
    protected bool TryGetPtzConfigurations(out PTZConfiguration[] configurations)
    {
        PTZConfiguration[] result = null;

        if (RequestExecutor.ExecuteWithRetry(client =>
        {
            using (var ptzclient = client.CreatePtzClient())
            {
                PTZConfiguration[] ptzConfigurations = ptzclient.GetConfigurations();

                if (ptzConfigurations == null || ptzConfigurations.Length == 0)
                {
                    throw new OnvifException("Не удалось получить PTZ конфигурации");
                }

                result = ptzConfigurations;
            }
        }))
        {
            configurations = result;
            return true;
        }

        configurations = null;
        return false;
    }

    /// <summary>
    /// The ExecuteWithRetry result is ignored, so a failed request gives null and never an
    /// exception.
    /// </summary>
    protected PTZConfiguration GetPtzConfiguration(string ptzConfToken)
    {
        PTZConfiguration result = null;

        RequestExecutor.ExecuteWithRetry(client =>
        {
            using (var ptzclient = client.CreatePtzClient())
            {
                result = ptzclient.GetConfiguration(ptzConfToken);
            }
        });

        return result;
    }

    protected bool AttachPtzConfiguration()
    {
        return RequestExecutor.ExecuteWithRetry(AttachPtzConfigurationOnDevice);
    }

    /// <summary>
    /// Reads imaging settings for the chosen profile's video source. A null reply is raised inside
    /// the delegate, and on false the out value stays null.
    /// </summary>
    protected bool TryGetImagingSettings(out ImagingSettings20 settings)
    {
        settings = null;
        ImagingSettings20 resultSettings = null;

        if (RequestExecutor.ExecuteWithRetry(client =>
        {
            using (var imagingClient = client.CreateImagingClient())
            {
                resultSettings = imagingClient.GetImagingSettings(_chosenProfile.VideoSourceConfiguration.SourceToken);

                if (resultSettings == null)
                {
                    throw new OnvifException("Не удалось получить настройки объектива по ONVIF");
                }
            }
        }))
        {
            settings = resultSettings;
            return true;
        }

        return false;
    }

    /// <summary>
    /// Reads the focus move options for the same video source, with the same null-reply and
    /// false-result handling as TryGetImagingSettings.
    /// </summary>
    protected bool TryGetMoveOptions(out MoveOptions20 options)
    {
        options = null;
        MoveOptions20 resultOptions = null;

        if (RequestExecutor.ExecuteWithRetry(client =>
        {
            using (var imagingClient = client.CreateImagingClient())
            {
                resultOptions = imagingClient.GetMoveOptions(_chosenProfile.VideoSourceConfiguration.SourceToken);

                if (resultOptions == null)
                {
                    throw new OnvifException("Не удалось получить опции фокуса объектива по ONVIF");
                }
            }
        }))
        {
            options = resultOptions;
            return true;
        }

        return false;
    }

    /// <summary>
    /// Returns null when no request succeeds.
    /// </summary>
    public PTZPreset[] GetPresets()
    {
        PTZPreset[] presets = null;

        RequestExecutor.ExecuteWithRetry(client =>
        {
            using (var ptzClient = client.CreatePtzClient())
            {
                presets = ptzClient.GetPresets(_chosenProfile.token);
            }
        });

        return presets;
    }

    /// <summary>
    /// The speed comes from the configuration and may be null when an empty configuration was
    /// substituted. The retry result is discarded, so callers are not told about failure.
    /// </summary>
    public void GotoPreset(string presetName)
    {
        RequestExecutor.ExecuteWithRetry(client =>
        {
            using (var ptzClient = client.CreatePtzClient())
            {
                ptzClient.GotoPreset(_chosenProfile.token, presetName, _ptzConf.DefaultPTZSpeed);
            }
        });
    }

    public void GotoHome()
    {
        RequestExecutor.ExecuteWithRetry(GotoHomeOnDevice);
    }

    /// <summary>
    /// The two flags choose which axes the device stops, pan/tilt and zoom, independently.
    /// </summary>
    public void StopPtz(bool stopPanTilt, bool stopZoom)
    {
        RequestExecutor.ExecuteWithRetry(client =>
        {
            using (var ptzClient = client.CreatePtzClient())
            {
                ptzClient.Stop(_chosenProfile.token, stopPanTilt, stopZoom);
            }
        });
    }

    /// <summary>
    /// Speeds are percentages scaled by CreateOnvifPTZContinuousSpeed; the move runs until StopPtz
    /// or the configured timeout, if one is kept.
    /// </summary>
    public void MovePanTilt(int panSpeed, int tiltSpeed)
    {
        RequestExecutor.ExecuteWithRetry(client =>
        {
            using (var ptzClient = client.CreatePtzClient())
            {
                ptzClient.ContinuousMove(_chosenProfile.token, CreateOnvifPTZContinuousSpeed(panSpeed, tiltSpeed), _ptzConf.DefaultPTZTimeout);
            }
        });
    }

    public void MoveZoom(int zoomSpeed)
    {
        RequestExecutor.ExecuteWithRetry(client =>
        {
            using (var ptzClient = client.CreatePtzClient())
            {
                ptzClient.ContinuousMove(_chosenProfile.token, CreateOnvifPTZContinuousSpeed(zoomSpeed), _ptzConf.DefaultPTZTimeout);
            }
        });
    }

    /// <summary>
    /// The integer speed is mapped onto the device's focus speed range before sending.
    /// </summary>
    public void MoveFocus(int focusSpeed)
    {
        RequestExecutor.ExecuteWithRetry(client =>
        {
            using (var imagingClient = client.CreateImagingClient())
            {
                imagingClient.Move(_chosenProfile.VideoSourceConfiguration.SourceToken, CreateOnvifFocusContinuousSpeed(focusSpeed));
            }
        });
    }

    public void StopFocus()
    {
        RequestExecutor.ExecuteWithRetry(StopFocusOnDevice);
    }

    /// <summary>
    /// Fetches the current settings and changes only the focus mode, so the other imaging values
    /// are written back as the device reported them. The false argument is the ONVIF
    /// ForcePersistence flag. _isAutoFocus changes only after SetImagingSettings returns without
    /// throwing.
    /// </summary>
    public void SetAutoFocus(bool value)
    {
        RequestExecutor.ExecuteWithRetry(client =>
        {
            if (TryGetImagingSettings(out ImagingSettings20 settings))
            {
                settings.Focus.AutoFocusMode = value ? AutoFocusMode.AUTO : AutoFocusMode.MANUAL;
                using (var imagingClient = client.CreateImagingClient())
                {
                    imagingClient.SetImagingSettings(_chosenProfile.VideoSourceConfiguration.SourceToken, settings, false);
                    _isAutoFocus = value;
                }
            }
        });
    }

    /// <summary>
    /// Divides each percentage by 100 without clamping. For example, pan 50 and tilt -100 become
    /// 0.5 and -1.0, while 150 would become 1.5.
    /// </summary>
    private PTZSpeed CreateOnvifPTZContinuousSpeed(int x, int y)
    {

        double x_normalized = x / 100.0;
        double y_normalized = y / 100.0;

        // Without a configured space, the generic velocity space is used, whose axes run from -1 to
        // 1.
        var space = string.IsNullOrEmpty(_ptzConf.DefaultContinuousPanTiltVelocitySpace)
                            ? "http://www.onvif.org/ver10/tptz/PanTiltSpaces/VelocityGenericSpace" : _ptzConf.DefaultContinuousPanTiltVelocitySpace;

        var result = new PTZSpeed
        {
            PanTilt = new Vector2D
            {
                space = space,
                x = (float)x_normalized,
                y = (float)y_normalized,
            }
        };

        return result;
    }

    /// <summary>
    /// Builds a zoom-only speed, so the pan/tilt part of the request stays unset. The percentage is
    /// scaled the same way, so zoom 25 becomes 0.25.
    /// </summary>
    private PTZSpeed CreateOnvifPTZContinuousSpeed(int x)
    {
        double x_normalized = x / 100.0;


        var space = string.IsNullOrEmpty(_ptzConf.DefaultContinuousZoomVelocitySpace)
            ? "http://www.onvif.org/ver10/tptz/ZoomSpaces/VelocityGenericSpace" : _ptzConf.DefaultContinuousZoomVelocitySpace;

        var result = new PTZSpeed
        {
            Zoom = new Vector1D()
            {
                space = space,
                x = (float)x_normalized
            }
        };

        return result;
    }

    private FocusMove CreateOnvifFocusContinuousSpeed(int x)
    {
        // Maps the input from the -100..100 range onto the stored focus speed range, which is
        // either -1..1 or the range the device reported.
        double x_normalized = RangeMapper2.ToTarget(x, -100, 100, _lastOnvifFocusSpeedRange.Min, _lastOnvifFocusSpeedRange.Max);

        var result = new FocusMove
        {
            Continuous = new ContinuousFocus
            {
                Speed = (float)x_normalized
            }
        };

        return result;
    }

    /// <summary>
    /// Attaches the selected PTZ configuration to the chosen media profile so PTZ requests by that
    /// profile token can use it.
    /// </summary>
    private void AttachPtzConfigurationOnDevice(OnvifDeviceContext device)
    {
        using (var client = device.CreateMediaClient())
        {
            client.AddPTZConfiguration(_chosenProfile.token, _ptzConf.token);
        }
    }

    private void GotoHomeOnDevice(OnvifDeviceContext device)
    {
        using (var client = device.CreatePtzClient())
        {
            // Uses the configuration's default speed, which may be null.
            client.GotoHomePosition(_chosenProfile.token, _ptzConf.DefaultPTZSpeed);
        }
    }

    private void StopFocusOnDevice(OnvifDeviceContext device)
    {
        using (var client = device.CreateImagingClient())
        {
            // Stops the focus move started by MoveFocus. Like the other imaging calls, it is
            // addressed by the video source token rather than the profile token.
            client.Stop(_chosenProfile.VideoSourceConfiguration.SourceToken);
        }
    }
}
