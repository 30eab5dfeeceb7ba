/*
 * Turns a camera's IR lights on and off through its light control CGI, and updates the IR-cut
 * filter parameter along with them. Create builds the controller, searches the camera's parameter
 * list for a known IR-cut filter name, then asks the light API for IR lights and sends enableLight
 * to each one. If any step fails, IsEnabled stays false, and ActivateLight and DeactivateLight
 * then return without doing anything. The parameter that is found decides both the update path and
 * whether yes/no or on/off values are used. All requests go through the injected IStringStorage.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;

/// <summary>
/// Class implements common light control of Axis cameras with VAPIX v2 support
/// http://www.axis.com/partner_pages/vapix_library/#subj=/common/lightcontrol/cgireq_switchonlight&section=com.axis.cgi.lightcontrol.switchonlight
/// </summary>
internal class LightController
{
    /// <summary>
    /// Endpoint for every light API request: the getLightInformation query and each per-light
    /// command.
    /// </summary>
    private const string _BASE_LIGHT_CONTROLL_CGI_PATH = @"/axis-cgi/lightcontrol.cgi";

    private readonly IStringStorage _deviceControlCb;

    /// <summary>
    /// True when the IR-cut parameter found is one of the two ImageSource names, which take yes/no
    /// rather than on/off.
    /// </summary>
    private bool _invert;

    private bool _isSupported;

    private string _switchIrCutFilterCgi = string.Empty;

    /// <summary>
    /// IDs of lights whose type is "IR"; each command is sent once per ID, so an empty list sends
    /// nothing.
    /// </summary>
    private List<string> _supportedIrLightsList = new List<string>();

    #region Constructor

    private LightController(IStringStorage deviceControlCb) => _deviceControlCb = deviceControlCb;

    #endregion

    public bool IsEnabled
    {
        get => _isSupported;

        private set => _isSupported = value;
    }

    /// <summary>
    /// The parameter search must run first, because _enableLight is only tried after it has set
    /// IsEnabled; the controller is returned even when disabled.
    /// </summary>
    public static LightController Create(string deviceId, IStringStorage deviceControlCb)
    {
        var lightController = new LightController(deviceControlCb);
        lightController._readIrCutchFilterParameters(deviceId);
        if (lightController.IsEnabled)
        {
            lightController._enableLight();
        }
        return lightController;
    }

    public void ActivateLight()
    {
        if (!IsEnabled)
            return;

        // With an ImageSource parameter the path ends in "IrCutFilter=no"; with a PTZ parameter it
        // ends in "=off".
        var state = _invert ? "no" : "off";
        _deviceControlCb.Remove(_switchIrCutFilterCgi + state);
        _sendLightCommAndLightIds("activateLight");
    }


    public void DeactivateLight()
    {
        if (!IsEnabled)
        {
            return;
        }
        string state = _invert ? "yes" : "on";
        _deviceControlCb.Remove(_switchIrCutFilterCgi + state);
        _sendLightCommAndLightIds("deactivateLight");
    }


    #region Private methods

    /// <summary>
    /// Keeps the LightId of each item whose LightType is "IR". A null at any level gives an empty
    /// list, and so does malformed JSON, which is also logged.
    /// </summary>
    private static List<string> _getSupportedIRLights(string rawLightInfo)
    {
        try
        {
            var lightInfo = JsonConvert.DeserializeObject<ApiRequest>(rawLightInfo);
            return lightInfo?.Data?.Items?
                .Where(item => item.LightType == "IR").Select(item => item.LightId)
                .ToList() ?? new List<string>();
        }
        catch (Newtonsoft.Json.JsonReaderException)
        {
            Logger.Log($"Camera doesn't support light control\n" +
                $"Light control info response:{rawLightInfo}");
            return new List<string>();
        }
    }

    /// <summary>
    /// Builds the JSON body by concatenation: ("enableLight", "led0") gives
    /// {"apiVersion":"1.0","method":"enableLight","params":{"lightID":"led0"}}.
    /// </summary>
    private static string _getLightCommandString(string onOffStatus, string lignId)
    {
        return "{\"apiVersion\":\"1.0\",\"method\":\"" + onOffStatus +
            "\",\"params\":{\"lightID\":\"" + lignId + "\"}}";
    }

    private void _readIrCutchFilterParameters(string deviceId)
    {
        // A non-numeric device ID disables light control; the number is used 0-based for
        // ImageSource names and 1-based for PTZ names.
        if (!int.TryParse(deviceId, out int channelNumber))
        {
            IsEnabled = false;
            return;
        }

        // The names are checked in order, so channel-specific names win over generic ones;
        // deviceId "2" gives "ImageSource.I1..." and "PTZ.Various.V2...".
        var irCutchFilterParametersNames = new[]
        {
                $"ImageSource.I{channelNumber - 1}.DayNight.IrCutFilter",
                "ImageSource.DayNight.IrCutFilter",
                $"PTZ.Various.V{channelNumber}.IrCutFilter",
                "PTZ.Various.IrCutFilter",
            };

        var cameraParamsCollection = _deviceControlCb.ReadValue("/axis-cgi/param.cgi?action=list");

        if (string.IsNullOrEmpty(cameraParamsCollection))
        {
            IsEnabled = false;
            return;
        }

        int i = 0;
        for (; i < irCutchFilterParametersNames.Length; i++)
        {
            var parameter = irCutchFilterParametersNames[i];
            // An ordinal substring search over the whole list text, so a name also matches inside
            // a longer name.
            if (cameraParamsCollection.IndexOf(parameter, StringComparison.Ordinal) != -1)
            {
                break;
            }
        }

        // no matching IRcut parameter found
        if (i == irCutchFilterParametersNames.Length)
        {
            IsEnabled = false;
            return;
        }

        // Indices 0 and 1 are the ImageSource names.
        _invert = i < 2;

        // switch on/off day/night mode
        _switchIrCutFilterCgi = "/axis-cgi/param.cgi?action=update&" +
            irCutchFilterParametersNames[i] + "=";

        IsEnabled = true;
    }

    private void _enableLight()
    {
        string lightInfo = _deviceControlCb.PostAndRead(_BASE_LIGHT_CONTROLL_CGI_PATH,
                @"{""apiVersion"":""1.0"", ""method"":""getLightInformation""}");
        if (string.IsNullOrEmpty(lightInfo))
        {
            IsEnabled = false;
            return;
        }

        var irLights = _getSupportedIRLights(lightInfo);
        if (irLights.Count == 0)
        {
            IsEnabled = false;
            return;
        }

        _supportedIrLightsList = irLights;
        // Every IR light is enabled before the controller reports itself enabled.
        _sendLightCommAndLightIds("enableLight");
        IsEnabled = true;
    }

    /// <summary>
    /// For all supported IR LED will be sent http command to device
    /// </summary>
    private void _sendLightCommAndLightIds(string statusCmd)
    {
        foreach (var lightId in _supportedIrLightsList)
        {
            string commandStr = _getLightCommandString(statusCmd, lightId);
            // Posted without awaiting or reading a reply, so a failed command does not change
            // IsEnabled.
            _deviceControlCb.PostAsync(_BASE_LIGHT_CONTROLL_CGI_PATH, commandStr);
        }
    }

    #endregion
}
