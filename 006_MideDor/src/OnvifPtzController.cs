/*
 * Drives pan, tilt, zoom, presets and focus of an ONVIF device for one media profile. LoadProfiles
 * fetches the device's profiles, and SelectProfile picks one and resolves its PTZ configuration.
 * Both are stored in _profile and _ptzConfiguration, which every later PTZ and imaging call reads,
 * so profiles must be loaded first. DetectFocusCapabilities then queries imaging settings and move
 * options to set the focus flags and the focus speed range. Each device request runs as a lambda
 * passed to OnvifCallDispatcher._qGAJcNHh8XeIyjpymBVaaipgTTN, whose boolean result the Try methods
 * pass on and the command methods discard.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using System.Xml;
using Gardalor.RealTimeFrameProviding;
using MideDor;
using MideDor.DevCon.Onvif.Exceptions;
using MideDor.OnvifImaging;
using MideDor.OnvifMedia;
using MideDor.OnvifPtz;

internal class OnvifPtzController : OnvifStreamProviderBase
{
    /// <summary>
    /// Set by SelectProfile. Its token addresses PTZ calls, and its video source configuration's
    /// SourceToken addresses imaging calls.
    /// </summary>
    private Profile _profile;
    /// <summary>
    /// Not null once SelectProfile completes, because it falls back to an empty PTZConfiguration.
    /// That empty configuration leads to the generic velocity spaces and a null timeout.
    /// </summary>
    private PTZConfiguration _ptzConfiguration;
    /// <summary>
    /// The three focus flags stay false until DetectFocusCapabilities finds the matching device
    /// data, and they stay false if it fails early.
    /// </summary>
    private bool _hasFocusSpeed;
    private bool _hasFocusLimits;
    private bool _isAutoFocus;

    public bool HasFocusSpeed
    {
        get { return _hasFocusSpeed; }
    }

    public bool HasFocusLimits
    {
        get { return _hasFocusLimits; }
    }

    public bool IsAutoFocus
    {
        get { return _isAutoFocus; }
    }

    /// <summary>
    /// Bounds for the focus speed. They stay at -1..1 unless the device reports a continuous focus
    /// speed range.
    /// </summary>
    private FloatRange _focusSpeedRange = new FloatRange { Max = +1.0f, Min = -1.0f };

    public OnvifPtzController(ConnectionParameters conParams, SubStreamParameters[] subParams,
        bool isAlternativeStream, bool isUsingOnlyExternalPort)
        : base(conParams, subParams, isAlternativeStream, isUsingOnlyExternalPort)
    {
    }

    /// <summary>
    /// Order matters here: DetectFocusCapabilities reads _profile, which LoadProfiles sets.
    /// </summary>
    public void InitializeFocusSupport()
    {
        _Ugb49oxEdw5RX8JGMNi22jH19Og();
        LoadProfiles();
        DetectFocusCapabilities();
    }

    private void DetectFocusCapabilities()
    {
        try
        {
            ImagingSettings20 imagingSettings20;
            MoveOptions20 moveOptions20;

            // Short-circuit order: imaging settings are fetched before move options, and the focus
            // fields are read only after both calls succeed.
            if (_GzPfIYUnGhcS5Pk2AXjRfXumcDk._ZgL37UqRIyx6oJ3pjedxFXegqzC != null
                && TryGetImagingSettings(out imagingSettings20)
                && TryGetMoveOptions(out moveOptions20)
                && imagingSettings20.Focus != null)
            {
                // The device's continuous speed range replaces the default -1..1 only when a
                // default focus speed and that range are both reported.
                if (imagingSettings20.Focus.DefaultSpeedSpecified && moveOptions20.Continuous?.Speed != null)
                {
                    _focusSpeedRange = moveOptions20.Continuous.Speed;
                    _hasFocusSpeed = true;
                }

                // Auto-focus is evaluated only when both focus limits are reported; otherwise
                // IsAutoFocus stays false.
                if (imagingSettings20.Focus.FarLimitSpecified && imagingSettings20.Focus.NearLimitSpecified)
                {
                    _hasFocusLimits = true;
                    _isAutoFocus =
                        imagingSettings20.Focus.AutoFocusMode == AutoFocusMode.AUTO;
                }
            }
        }
        catch (Exception ex)
        {
            // The exception is logged and swallowed, leaving the flags as far as they were set.
            Logger._U8ZSeiRG735yEmtExsQPmLt1MRb(ex, "Can't get focus support for ONVIF client");
        }
    }

    protected PTZConfiguration SelectChannelPtzConfiguration(IEnumerable<PTZConfiguration> ptzConfigurations)
    {
        // ChannelNum is 1-based, so channel 1 maps to video source index 0.
        var requestedChannelIdx = ConParams.ChannelNum - 1;
        var videoSources = _bE9XNT9N6fNFBZFCneQRAlpirnP();

        if (requestedChannelIdx >= videoSources.Length)
        {
            throw new OnvifException("Not found suitable videosource under a given channel");
        }

        var relatedVideoSourceToken = videoSources.ElementAt(requestedChannelIdx).token;

        // Returns the first configuration whose token equals the chosen video source's token. Null
        // entries are skipped by the null-conditional access.
        foreach (PTZConfiguration config in ptzConfigurations)
        {
            if (config?.token == relatedVideoSourceToken)
            {
                return config;
            }
        }

        throw new OnvifException("Not found a suitable PTZ configuration for a given channel.");
    }

    private void SelectProfile(IEnumerable<Profile> profiles)
    {
        // Multi-channel servers narrow the profiles through _KtJ6OsqrLR2b5SfW5at2EGk5DPs; other
        // servers use all profiles.
        var suitableProfiles = ConParams.IsMultiChannelServer ? _KtJ6OsqrLR2b5SfW5at2EGk5DPs(profiles) : profiles;

        if (!suitableProfiles.Any())
        {
            throw new OnvifException("Not found suitable profile under PTZ");
        }

        // Prefers a profile that already carries a PTZ configuration with a token. That
        // configuration is then fetched again from the device by its token.
        _profile = suitableProfiles
            .FirstOrDefault(x => x.PTZConfiguration != null && !string.IsNullOrEmpty(x.PTZConfiguration.token));

        if (_profile == null)
        {
            // When no profile has PTZ attached, the first profile is used and a configuration is
            // attached to it on the device.
            _profile = suitableProfiles.First();

            PTZConfiguration[] ptzConfigurations;

            if (!TryGetPtzConfigurations(out ptzConfigurations))
            {
                // If the configurations cannot be listed, an empty one is used and nothing is
                // attached.
                _ptzConfiguration = new PTZConfiguration();
            }
            else
            {
                // Single-channel servers take the first listed configuration. The listing lambda
                // rejects an empty array, so index 0 exists whenever it assigned one.
                _ptzConfiguration = ConParams.IsMultiChannelServer
                    ? SelectChannelPtzConfiguration(ptzConfigurations)
                    : ptzConfigurations[0];

                if (!TryAttachPtzConfiguration())
                {
                    throw new OnvifException("Could not attach PTZ configuration to the profile");
                }
            }
        }
        else
        {
            _ptzConfiguration =
                GetPtzConfiguration(_profile.PTZConfiguration.token) ??
                new PTZConfiguration();
        }

        if (!string.IsNullOrEmpty(_ptzConfiguration.DefaultPTZTimeout))
        {
            try
            {
                // XmlConvert parses the xsd:duration form. For example, "PT5S" gives 5 seconds and
                // is cleared, while "PT30S" is kept. A cleared timeout is sent as null with
                // continuous moves.
                if (XmlConvert.ToTimeSpan(_ptzConfiguration.DefaultPTZTimeout).TotalSeconds < 10)
                {
                    _ptzConfiguration.DefaultPTZTimeout = null;
                }
            }
            catch (FormatException ex)
            {
                // Unparseable text is logged and also cleared.
                Logger._U8ZSeiRG735yEmtExsQPmLt1MRb(
                    ex, string.Format("Error PTZ Timeout Parsing, Source Row: {0}",
                        _ptzConfiguration.DefaultPTZTimeout));
                _ptzConfiguration.DefaultPTZTimeout = null;
            }
        }
    }

    protected void LoadProfiles()
    {
        Profile[] profiles = null;

        if (!OnvifCallDispatcher._qGAJcNHh8XeIyjpymBVaaipgTTN(x =>
        {
            using (var mediaClient = x._rbINn29VdBTihMIOMYUISigC46r())
            {
                profiles = mediaClient.GetProfiles();
            }
        }))
        {
            throw new OnvifException("Failed to get device profiles");
        }

        // Reached only when the dispatcher reported success.
        SelectProfile(profiles);
    }

    protected bool TryGetPtzConfigurations(out PTZConfiguration[] ptzConfigurations)
    {
        PTZConfiguration[] configs = null;

        if (OnvifCallDispatcher._qGAJcNHh8XeIyjpymBVaaipgTTN(x =>
        {
            using (var ptzClient = x._A3YXcDSyWjGHec4aaWAUBAVoAKL())
            {
                var ptzConfigs = ptzClient.GetConfigurations();

                // A missing or empty list is thrown inside the lambda instead of being assigned,
                // so configs stays null in that case.
                if (ptzConfigs == null || ptzConfigs.Length == 0)
                {
                    throw new OnvifException("Failed to get PTZ configuration");
                }

                configs = ptzConfigs;
            }
        }))
        {
            ptzConfigurations = configs;
            return true;
        }

        ptzConfigurations = null;
        return false;
    }

    protected PTZConfiguration GetPtzConfiguration(string configurationToken)
    {
        PTZConfiguration config = null;

        OnvifCallDispatcher._qGAJcNHh8XeIyjpymBVaaipgTTN(x =>
        {
            using (var ptzClient = x._A3YXcDSyWjGHec4aaWAUBAVoAKL())
            {
                config = ptzClient.GetConfiguration(configurationToken);
            }
        });

        // Null when the request did not assign a configuration; SelectProfile then falls back to
        // an empty one.
        return config;
    }

    protected bool TryAttachPtzConfiguration()
    {
        return OnvifCallDispatcher._qGAJcNHh8XeIyjpymBVaaipgTTN(x =>
        {
            using (var mediaClient = x._rbINn29VdBTihMIOMYUISigC46r())
            {
                // Links the chosen configuration to the chosen profile on the device, so later PTZ
                // calls by profile token use it.
                mediaClient.AddPTZConfiguration(_profile.token, _ptzConfiguration.token);
            }
        });
    }

    protected bool TryGetImagingSettings(out ImagingSettings20 outImagingSettings)
    {
        outImagingSettings = null;

        ImagingSettings20 imagingSettings = null;
        if (OnvifCallDispatcher._qGAJcNHh8XeIyjpymBVaaipgTTN(x =>
        {
            using (var imagingClient = x._CY5xoYaXPdobNRxDGnWRjVc4FdOA())
            {
                // Imaging is addressed by the profile's video source token, not the profile token.
                imagingSettings =
                    imagingClient.GetImagingSettings(_profile.VideoSourceConfiguration
                        .SourceToken);

                if (imagingSettings == null)
                {
                    throw new OnvifException("Could not get the lens settings on ONVIF");
                }
            }
        }))
        {
            outImagingSettings = imagingSettings;
            return true;
        }

        // The out value stays null on this path.
        return false;
    }

    protected bool TryGetMoveOptions(out MoveOptions20 moveOptions)
    {
        moveOptions = null;

        MoveOptions20 tmpMoveOptions = null;
        if (OnvifCallDispatcher._qGAJcNHh8XeIyjpymBVaaipgTTN(x =>
        {
            using (var imagingClient = x._CY5xoYaXPdobNRxDGnWRjVc4FdOA())
            {
                tmpMoveOptions =
                    imagingClient.GetMoveOptions(_profile.VideoSourceConfiguration
                        .SourceToken);

                if (tmpMoveOptions == null)
                {
                    throw new OnvifException("Could not get the focus options for ONVIF");
                }
            }
        }))
        {
            moveOptions = tmpMoveOptions;
            return true;
        }

        return false;
    }

    public PTZPreset[] GetPresets()
    {
        PTZPreset[] presets = null;
        OnvifCallDispatcher._qGAJcNHh8XeIyjpymBVaaipgTTN(x =>
        {
            using (var ptzClient = x._A3YXcDSyWjGHec4aaWAUBAVoAKL())
            {
                // Null if the request never assigned a result.
                presets = ptzClient.GetPresets(_profile.token);
            }
        });

        return presets;
    }

    public void GotoPreset(string preset)
    {
        OnvifCallDispatcher._qGAJcNHh8XeIyjpymBVaaipgTTN(x =>
        {
            using (var ptzClient = x._A3YXcDSyWjGHec4aaWAUBAVoAKL())
            {
                // Uses the configuration's default speed, which the empty fallback configuration
                // does not set.
                ptzClient.GotoPreset(_profile.token, preset, _ptzConfiguration.DefaultPTZSpeed);
            }
        });
    }

    public void GoHome()
    {
        OnvifCallDispatcher._qGAJcNHh8XeIyjpymBVaaipgTTN(x =>
        {
            using (var ptzClient = x._A3YXcDSyWjGHec4aaWAUBAVoAKL())
            {
                ptzClient.GotoHomePosition(_profile.token, _ptzConfiguration.DefaultPTZSpeed);
            }
        });
    }

    public void StopPtz(bool pan, bool tilt)
    {
        OnvifCallDispatcher._qGAJcNHh8XeIyjpymBVaaipgTTN(x =>
        {
            using (var ptzClient = x._A3YXcDSyWjGHec4aaWAUBAVoAKL())
            {
                ptzClient.Stop(_profile.token, pan, tilt);
            }
        });
    }

    /// <summary>
    /// The dispatcher's argument is named z in this method because x and y are the pan and tilt
    /// percentages.
    /// </summary>
    public void ContinuousPanTilt(int x, int y)
    {
        OnvifCallDispatcher._qGAJcNHh8XeIyjpymBVaaipgTTN(z =>
        {
            using (var ptzClient = z._A3YXcDSyWjGHec4aaWAUBAVoAKL())
            {
                // The configuration's DefaultPTZTimeout, possibly cleared by SelectProfile, is
                // sent as the move timeout.
                ptzClient.ContinuousMove(_profile.token, CreatePanTiltSpeed(x, y), _ptzConfiguration.DefaultPTZTimeout);
            }
        });
    }

    public void ContinuousZoom(int zoomPercents)
    {
        OnvifCallDispatcher._qGAJcNHh8XeIyjpymBVaaipgTTN(x =>
        {
            using (var ptzClient = x._A3YXcDSyWjGHec4aaWAUBAVoAKL())
            {
                ptzClient.ContinuousMove(_profile.token, CreateZoomSpeed(zoomPercents),
                    _ptzConfiguration.DefaultPTZTimeout);
            }
        });
    }

    public void MoveFocus(int focusPercents)
    {
        OnvifCallDispatcher._qGAJcNHh8XeIyjpymBVaaipgTTN(x =>
        {
            // Focus goes through the imaging client factory and is addressed by video source
            // token.
            using (var ptzClient = x._CY5xoYaXPdobNRxDGnWRjVc4FdOA())
            {
                ptzClient.Move(
                    _profile.VideoSourceConfiguration.SourceToken,
                    CreateFocusMove(focusPercents));
            }
        });
    }

    public void StopImaging()
    {
        OnvifCallDispatcher._qGAJcNHh8XeIyjpymBVaaipgTTN(x =>
        {
            using (var client = x._CY5xoYaXPdobNRxDGnWRjVc4FdOA())
            {
                client.Stop(_profile.VideoSourceConfiguration.SourceToken);
            }
        });
    }

    public void SetAutoFocus(bool autofocus)
    {
        OnvifCallDispatcher._qGAJcNHh8XeIyjpymBVaaipgTTN(x =>
        {
            ImagingSettings20 imagingSettings;
            // Reads the current settings first, so the write-back changes only the focus mode. If
            // the read fails, nothing is sent.
            if (TryGetImagingSettings(out imagingSettings))
            {
                imagingSettings.Focus.AutoFocusMode = (autofocus ? AutoFocusMode.AUTO : AutoFocusMode.MANUAL);
                using (var client = x._CY5xoYaXPdobNRxDGnWRjVc4FdOA())
                {
                    // The false argument is the ONVIF ForcePersistence flag. IsAutoFocus is not
                    // updated by this method.
                    client.SetImagingSettings(_profile.VideoSourceConfiguration.SourceToken, imagingSettings, false);
                }
            }
        });
    }
    
    private PTZSpeed CreatePanTiltSpeed(int panPercents, int tiltPercents)
    {
        // Converts percent to a fraction: 50 gives 0.5 and -100 gives -1.0. Values are not
        // clamped, so 150 gives 1.5.
        double panValue = panPercents / 100.0;
        double tiltValue = tiltPercents / 100.0;

        // The device's default velocity space is used when set. Otherwise the generic velocity space
        // is used, where values run -1..1.
        string panTiltSpace = string.IsNullOrEmpty(_ptzConfiguration.DefaultContinuousPanTiltVelocitySpace)
            ? "http://www.onvif.org/ver10/tptz/PanTiltSpaces/VelocityGenericSpace"
            : _ptzConfiguration.DefaultContinuousPanTiltVelocitySpace;

        PTZSpeed speed = new PTZSpeed
        {
            PanTilt = new Vector2D
            {
                space = panTiltSpace,
                x = (float) panValue,
                y = (float) tiltValue
            }
        };

        return speed;
    }

    private PTZSpeed CreateZoomSpeed(int zoomInPercent)
    {
        // Same conversion as pan and tilt: -25 gives -0.25, keeping the sign as the zoom
        // direction.
        double zoom = zoomInPercent / 100.0;

        string zoomSpace = string.IsNullOrEmpty(_ptzConfiguration.DefaultContinuousZoomVelocitySpace)
            ? "http://www.onvif.org/ver10/tptz/ZoomSpaces/VelocityGenericSpace"
            : _ptzConfiguration.DefaultContinuousZoomVelocitySpace;

        PTZSpeed speed = new PTZSpeed
        {
            Zoom = new Vector1D
            {
                space = zoomSpace,
                x = (float) zoom
            }
        };

        return speed;
    }

    private FocusMove CreateFocusMove(int focusInPercent)
    {
        // Passes the percentage with its -100..100 bounds and the current focus speed range to
        // CoordinateMath._8xzQx3GrB3tQ9B2LwgjmidfA26q. The result becomes the continuous focus
        // speed.
        double speedInRange = CoordinateMath._8xzQx3GrB3tQ9B2LwgjmidfA26q(focusInPercent, -100, 100,
            _focusSpeedRange.Min, _focusSpeedRange.Max);

        FocusMove focusMove = new FocusMove
        {
            Continuous = new ContinuousFocus { Speed = (float) speedInRange }
        };

        return focusMove;
    }
}
