/*
 * Drives pan, tilt, zoom, presets and lens focus on an ONVIF device through the media, PTZ and
 * imaging clients that CommandRunner creates. LoadFocusCapabilities or RecreateOnvifClients must
 * run first: they read the device profiles, pick one profile and a PTZ configuration, and keep
 * both in fields. Every later command reads those fields, using the profile token for PTZ calls
 * and the profile's video source token for imaging calls. Most commands go through SafeClientCall
 * and ignore its result, so a failed command does not reach the caller.
 */
using Gardalor.RealTimeFrameProviding;
using MideDor.DevCon.Onvif.Exceptions;
using MideDor.OnvifImaging;
using MideDor.OnvifMedia;
using MideDor.OnvifPtz;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using AutoFocusMode = MideDor.OnvifImaging.AutoFocusMode;
using ContinuousFocus = MideDor.OnvifImaging.ContinuousFocus;
using FloatRange = MideDor.OnvifImaging.FloatRange;
using FocusMove = MideDor.OnvifImaging.FocusMove;
using ImagingSettings20 = MideDor.OnvifImaging.ImagingSettings20;
using MoveOptions20 = MideDor.OnvifImaging.MoveOptions20;
using Profile = MideDor.OnvifMedia.Profile;
using PTZConfiguration = MideDor.OnvifPtz.PTZConfiguration;
using PTZPreset = MideDor.OnvifPtz.PTZPreset;
using PTZSpeed = MideDor.OnvifPtz.PTZSpeed;
using Vector1D = MideDor.OnvifPtz.Vector1D;
using Vector2D = MideDor.OnvifPtz.Vector2D;

internal class OnvifPtzFocusProvider : OnvifStreamSourceBase
{
    #region Private Fields

    /// <summary>
    /// Set only by GetPtzInfo. PTZ commands send its token, and focus and auto-focus commands send
    /// its video source token.
    /// </summary>
    private Profile m_Profile;

    /// <summary>
    /// Can be an empty PTZConfiguration when no configuration could be read, so its timeout, speed
    /// and velocity-space members may be null.
    /// </summary>
    private PTZConfiguration m_PtzConfiguration;

    private bool speedComputed;

    private bool focusComputed;

    /// <summary>
    /// Device focus speed range used by CreateFocusMove; it keeps the -1..1 default unless
    /// LoadFocusCapabilities reads a continuous speed range.
    /// </summary>
    private FloatRange m_FocusZoomSpeedRange = new FloatRange { Min = -1, Max = 1 };

    private bool autoFocus;

    #endregion Private Fields

    #region Properties

    /// <summary>
    /// Stays false until LoadFocusCapabilities finds a default focus speed together with continuous
    /// move options.
    /// </summary>
    public bool HasFocusSpeed
    {
        get { return speedComputed; }
    }

    public bool HasFocusLimits
    {
        get { return focusComputed; }
    }

    public bool IsAutoFocusEnabled
    {
        get { return autoFocus; }
    }

    #endregion Properties

    #region Constructors

    public OnvifPtzFocusProvider(ConnectionParameters conParams, SubStreamParameters[] subParams, bool isAlternativeStream)
        : base(conParams, subParams, isAlternativeStream, false)
    {
    }

    #endregion Constructors

    #region Private Methods

    public void LoadFocusCapabilities()
    {
        // Profiles are read only after the device is initialized, and focus settings only after a
        // profile is chosen, because imaging calls need its video source token.
        this.InitializeDevice();
        this.RecreateOnvifClients();
        if (this.Endpoints.Address != null)
        {
            ImagingSettings20 imagingSettings;
            MoveOptions20 moveOptions;
            if (this.TryGetImagingSettings(out imagingSettings) &&
                this.TryGetMoveOptions(out moveOptions) &&
                imagingSettings.Focus != null)
            {
                // Минимальная и максимальная скорость движения приблизительно от -1 до 1

                if (imagingSettings.Focus.DefaultSpeedSpecified && moveOptions.Continuous != null && moveOptions.Continuous.Speed != null)
                {
                    // The range is taken from the move options only when the settings also report
                    // a default speed; otherwise the -1..1 default stays.
                    this.m_FocusZoomSpeedRange = moveOptions.Continuous.Speed;
                    this.speedComputed = true;
                }

                if (imagingSettings.Focus.FarLimitSpecified && imagingSettings.Focus.NearLimitSpecified)
                {
                    // Auto-focus state is read only when both focus limits are reported, so a
                    // device without limits leaves IsAutoFocusEnabled as it was.
                    this.focusComputed = true;
                    this.autoFocus = imagingSettings.Focus.AutoFocusMode == AutoFocusMode.AUTO;
                }
            }
        }
    }

    protected PTZConfiguration SelectPtzConfigurationForChannel(IEnumerable<PTZConfiguration> configs)
    {
        // ChannelNum is one-based, so channel 1 maps to index 0.
        int channelIndex = this.ConParams.ChannelNum - 1;

        // Sorting and grouping by token collapses duplicate tokens, so the index counts distinct
        // tokens in sorted order: tokens "b", "a", "a" give groups "a" and "b", channel 2 gets
        // "b", and channel 3 throws.
        var grByToken = configs.OrderBy(x => x.token).GroupBy(x => x.token);
        if (channelIndex >= grByToken.Count())
            throw new OnvifException("Не найдена подходящая конфигурация PTZ под заданный канал");

        return grByToken.ElementAt(channelIndex).First();
    }

    private void GetPtzInfo(IEnumerable<Profile> profiles)
    {
        // On a multi-channel server only the profiles of the configured channel are considered.
        var validProfiles = this.ConParams.IsMultiChannelServer ?
            this.SelectChannelProfiles(profiles) :
            profiles;

        if (!validProfiles.Any())
            throw new OnvifException("Не найден подходящий профиль под PTZ");

        // A profile already carrying a PTZ configuration token is preferred.
        this.m_Profile = // Если один профиль и он не PTZ - это будет не PTZ-профиль, но в m_PtzConfiguration может быть PTZ-конфигурация
            validProfiles.FirstOrDefault(x =>
                x.PTZConfiguration != null && !string.IsNullOrEmpty(x.PTZConfiguration.token));
        if (this.m_Profile == null)
        {
            // Without such a profile the first one is used and a PTZ configuration is attached to
            // it on the device.
            this.m_Profile = validProfiles.First();
            PTZConfiguration[] configs;
            // If the configurations cannot be read, an empty configuration is used and nothing is
            // attached, so later PTZ calls go out with null speed and timeout.
            if (this.TryGetPtzConfigurations(out configs) == false)
                this.m_PtzConfiguration = new PTZConfiguration();
            else
            {
                this.m_PtzConfiguration = this.ConParams.IsMultiChannelServer ? this.SelectPtzConfigurationForChannel(configs) : configs[0];

                // Attaching must succeed here, because the PTZ commands address the device by this
                // profile token.
                if (!this.AttachPtzConfigurationToProfile())
                    throw new OnvifException("Не удалось прикрепить PTZ-конфигурацию к профилю");
            }
        }
        else
        {
            // A failed lookup of the profile's own configuration also falls back to an empty
            // configuration.
            this.m_PtzConfiguration = this.GetPtzConfiguration(this.m_Profile.PTZConfiguration.token) ?? new PTZConfiguration();
        }            

        // DefaultPTZTimeout is an XML duration string passed as the timeout of ContinuousMove.
        if (!string.IsNullOrEmpty(this.m_PtzConfiguration.DefaultPTZTimeout))
        {
            try
            {
                // Timeouts under ten seconds are cleared to null: "PT5S" gives 5 seconds and is
                // cleared, while "PT30S" is kept.
                if (XmlConvert.ToTimeSpan(this.m_PtzConfiguration.DefaultPTZTimeout).TotalSeconds < 10d)
                    this.m_PtzConfiguration.DefaultPTZTimeout = null;                        
            }
            catch (FormatException ex)
            {
                // An unparsable timeout is logged with its source string and cleared rather than
                // aborting profile setup.
                ErrorLogger.LogProblem(ex, string.Format("Ошибка при парсинге таймаута PTZ, исходная строка: {0}", this.m_PtzConfiguration.DefaultPTZTimeout));
                this.m_PtzConfiguration.DefaultPTZTimeout = null;
            }
        }
    }

    protected void RecreateOnvifClients()
    {
        Profile[] profiles = null;
        // Failure to read profiles is fatal, since no command can run without a profile.
        if (this.CommandRunner.SafeClientCall(factory =>
        {
            using (MediaClient client = factory.CreateMediaClient())
            {
                profiles = client.GetProfiles();
            }
        }) == false)
            throw new OnvifException("Не удалось получить профили устройства");
        this.GetPtzInfo(profiles);
    }

    protected bool TryGetPtzConfigurations(out PTZConfiguration[] result)
    {
        PTZConfiguration[] ptzTokens = null;
        if (this.CommandRunner.SafeClientCall(factory =>
        {
            using (PTZClient macroscopPtz = factory.CreatePtzClient())
            {
                var tokens = macroscopPtz.GetConfigurations();
                // A null or empty list raises an OnvifException inside the delegate; the method
                // reports true only when SafeClientCall reports success.
                if (tokens == null || tokens.Length == 0)
                    throw new OnvifException("Не удалось получить PTZ конфигурации");

                ptzTokens = tokens;
            }
        }) == true)
        {
            result = ptzTokens;
            return true;
        }
        result = null;
        return false;
    }

    protected PTZConfiguration GetPtzConfiguration(string token)
    {
        PTZConfiguration result = null;
        // The result of SafeClientCall is ignored, so a failed call returns null, which GetPtzInfo
        // replaces with an empty configuration.
        this.CommandRunner.SafeClientCall(factory =>
            {
                using (PTZClient macroscopPtz = factory.CreatePtzClient())
                {
                    result = macroscopPtz.GetConfiguration(token);
                }
            });
        return result;
    }

    protected bool AttachPtzConfigurationToProfile()
    {
        // Returns SafeClientCall's result, which GetPtzInfo turns into an exception when it is
        // false.
        return this.CommandRunner.SafeClientCall(factory =>
            {
                using (MediaClient macroscopMediaClient = factory.CreateMediaClient())
                {
                    macroscopMediaClient.AddPTZConfiguration(this.m_Profile.token, this.m_PtzConfiguration.token);
                }
            });
    }

    protected bool TryGetImagingSettings(out ImagingSettings20 settings)
    {
        settings = null;
        ImagingSettings20 innerSettings = null;

        if (this.CommandRunner.SafeClientCall(factory =>
        {
            using (ImagingPortClient macroscopClient = factory.CreateImagingClient())
            {
                // Imaging settings are requested for the selected profile's video source, not for
                // the profile itself.
                innerSettings = macroscopClient.GetImagingSettings(this.m_Profile.VideoSourceConfiguration.SourceToken);

                // A null answer raises an exception inside the delegate, and the method then
                // leaves settings null.
                if (innerSettings == null)
                    throw new OnvifException("Не удалось получить настройки объектива по ONVIF");
            }
        }))
        {
            settings = innerSettings;
            return true;
        }
        return false;
    }

    protected bool TryGetMoveOptions(out MoveOptions20 moveOptions)
    {
        moveOptions = null;
        MoveOptions20 innerMoveOptions = null;

        if (this.CommandRunner.SafeClientCall(factory =>
            {
                using (ImagingPortClient macroscopClient = factory.CreateImagingClient())
                {
                    // Same pattern as TryGetImagingSettings: a null answer raises inside the
                    // delegate and moveOptions stays null.
                    innerMoveOptions = macroscopClient.GetMoveOptions(this.m_Profile.VideoSourceConfiguration.SourceToken);

                    if (innerMoveOptions == null)
                        throw new OnvifException("Не удалось получить опции фокуса объектива по ONVIF");
                }
            }))
        {
            moveOptions = innerMoveOptions;
            return true;
        }
        return false;
    }

    #endregion Private Methods

    #region Focus
    public void SetAutoFocus(bool isAutoFocus)
    {
        // Reads the current imaging settings, changes only the focus mode and writes the whole set
        // back, so other imaging values are sent unchanged.
        this.CommandRunner.SafeClientCall(factory =>
        {
            ImagingSettings20 settings;

            // Runs a second SafeClientCall inside this one; when the read fails nothing is
            // written.
            if (this.TryGetImagingSettings(out settings))
            {
                settings.Focus.AutoFocusMode = (isAutoFocus) ? AutoFocusMode.AUTO : AutoFocusMode.MANUAL;
                using (ImagingPortClient macroscopClient = factory.CreateImagingClient())
                {
                    // The false argument is the ONVIF ForcePersistence flag, so the change is not
                    // requested to persist.
                    macroscopClient.SetImagingSettings(this.m_Profile.VideoSourceConfiguration.SourceToken, settings, false);
                }
            }
        });
    }

    #endregion Focus

    #region Presets

    /// <summary>
    /// Получить свойства предустановок
    /// </summary>
    public PTZPreset[] GetPresets()
    {
        PTZPreset[] result = null;

        this.CommandRunner.SafeClientCall(factory =>
            {
                using (PTZClient macroscopClient = factory.CreatePtzClient())
                {
                    // Returns null when the call fails, because SafeClientCall's result is
                    // ignored.
                    result = macroscopClient.GetPresets(this.m_Profile.token);
                }
            });
        return result;
    }

    /// <summary>
    /// Вызвать предустановку
    /// </summary>
    public void GotoPreset(string presetToken)
    {
        this.CommandRunner.SafeClientCall(factory =>
            {
                using (PTZClient macroscopClient = factory.CreatePtzClient())
                {
                    // DefaultPTZSpeed can be null when the configuration is an empty fallback.
                    macroscopClient.GotoPreset(this.m_Profile.token, presetToken, this.m_PtzConfiguration.DefaultPTZSpeed);
                }
            });
    }

    #endregion Presets

    #region Ptz

    private PTZSpeed CreatePanTiltZoomSpeed(int x, int y)
    {
        // Caller speeds are percentages, so 50 becomes 0.5 in the generic velocity space; the value
        // is not clamped, so 150 is sent as 1.5.
        double cx = x / 100.0;
        double cy = y / 100.0;

        // An empty configured space falls back to the ONVIF generic pan-tilt velocity space.
        string panTiltSpace = string.IsNullOrEmpty(this.m_PtzConfiguration.DefaultContinuousPanTiltVelocitySpace) ?
            "http://www.onvif.org/ver10/tptz/PanTiltSpaces/VelocityGenericSpace" :
            this.m_PtzConfiguration.DefaultContinuousPanTiltVelocitySpace;

        // Only the pan-tilt vector is set, so a move built here carries no zoom.
        var result = new PTZSpeed
        {
            PanTilt = new Vector2D
            {
                space = panTiltSpace,
                x = (float)cx,
                y = (float)cy
            }
        };
        return result;
    }

    private PTZSpeed CreateZoomSpeed(int x)
    {
        // Same percentage scaling as pan-tilt: a zoom speed of 25 becomes 0.25, and a negative
        // value zooms the other way.
        double cx = x / 100.0;

        // An empty configured space falls back to the ONVIF generic zoom velocity space.
        string zoomSpace = string.IsNullOrEmpty(this.m_PtzConfiguration.DefaultContinuousZoomVelocitySpace) ?
            "http://www.onvif.org/ver10/tptz/ZoomSpaces/VelocityGenericSpace" :
            this.m_PtzConfiguration.DefaultContinuousZoomVelocitySpace;

        var result = new PTZSpeed
        {
            Zoom = new Vector1D
            {
                space = zoomSpace,
                x = (float)cx
            }
        };
        return result;
    }

    private FocusMove CreateFocusMove(int speed)
    {
        // The caller's -100..100 speed and the device focus range go to PtzAxisRange.Rescale, so
        // the result depends on what LoadFocusCapabilities read into m_FocusZoomSpeedRange.
        double convertedSpeed = PtzAxisRange.Rescale(speed, -100d, 100d, this.m_FocusZoomSpeedRange.Min, this.m_FocusZoomSpeedRange.Max);

        var result = new FocusMove
        {
            Continuous = new ContinuousFocus
            {
                Speed = (float)convertedSpeed
            }
        };
        return result;
    }

    public void ContinuousPanTilt(int xSpeed, int ySpeed)
    {
        this.CommandRunner.SafeClientCall(factory =>
           {
               using (PTZClient macroscopClient = factory.CreatePtzClient())
               {
                   // The timeout is null when GetPtzInfo cleared it or no configuration was read.
                   macroscopClient.ContinuousMove(this.m_Profile.token, this.CreatePanTiltZoomSpeed(xSpeed, ySpeed), this.m_PtzConfiguration.DefaultPTZTimeout);
               }
           });
    }

    public void ContinuousZoom(int zoomSpeed)
    {
        this.CommandRunner.SafeClientCall(factory =>
           {
               using (PTZClient macroscopClient = factory.CreatePtzClient())
               {
                   // Zoom uses the same ContinuousMove call with a speed that has only a zoom
                   // vector.
                   macroscopClient.ContinuousMove(this.m_Profile.token, this.CreateZoomSpeed(zoomSpeed), this.m_PtzConfiguration.DefaultPTZTimeout);
               }
           });
    }

    public void GoToHomePosition()
    {
        this.CommandRunner.SafeClientCall(factory =>
           {
               using (PTZClient macroscopClient = factory.CreatePtzClient())
               {
                   macroscopClient.GotoHomePosition(this.m_Profile.token, this.m_PtzConfiguration.DefaultPTZSpeed);
               }
           });
    }

    public void Stop()
    {
        this.CommandRunner.SafeClientCall(factory =>
           {
               using (PTZClient macroscopClient = factory.CreatePtzClient())
               {
                   // Both flags are true, so pan-tilt and zoom movement are stopped together;
                   // focus needs StopFocus.
                   macroscopClient.Stop(this.m_Profile.token, true, true);
               }
           });
    }

    public void MoveFocus(int speed)
    {
        this.CommandRunner.SafeClientCall(factory =>
        {
            using (ImagingPortClient macroscopClient = factory.CreateImagingClient())
            {
                // Focus moves go to the imaging service for the video source, not to the PTZ
                // service.
                macroscopClient.Move(this.m_Profile.VideoSourceConfiguration.SourceToken, this.CreateFocusMove(speed));
            }
        });
    }

    public void StopFocus()
    {
        this.CommandRunner.SafeClientCall(factory =>
            {
                using (ImagingPortClient macroscopClient = factory.CreateImagingClient())
                {
                    // Stops only the focus movement started by MoveFocus; pan, tilt and zoom are
                    // not affected.
                    macroscopClient.Stop(this.m_Profile.VideoSourceConfiguration.SourceToken);
                }
            });
    }

    #endregion Ptz
}
