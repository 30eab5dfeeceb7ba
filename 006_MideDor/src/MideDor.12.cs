/*
 * Registers one camera model with the host and supplies the per-stream classes, stream settings
 * and PTZ control used for it. The plugin's Initialize calls RegisterSupportedCameras, which
 * registers a device type and three stream formats (MJPEG, MPEG4, H264) and installs two
 * callbacks. GetCameraService chooses a stream class for each requested sub-stream, and
 * SetDeviceParameters sends resolution and frame-rate commands to the camera over HTTP. The frame
 * provider works out the RTSP port and stream path. The PTZ device turns pan, tilt, zoom and focus
 * requests into HTTP command URLs. Continuous moves share one background transfer whose command
 * list is swapped under a lock.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using System.Web;

using Gardalor;

using Gardalor.RealTimeFrameProviding;
using Gardalor.Config;
using Gardalor.IpDevices;

using Gardalor.IpDevices.Registration;

using Gardalor.IpDevices.PTZ;

using Basic.Device.Ptz;
using Basic.Device.Ptz.Enums;
using Basic.Utils.Network;

/// <summary>
/// Plugin entry point; the host calls Initialize to get the device type and its streams registered.
/// </summary>
public class MacroscopDevicePlugin : IPlugin
{
    /// <summary>
    /// The same GUID string is parsed into the model key, the device-type registration and all
    /// three stream registrations, so these stay linked only while they all use this constant.
    /// </summary>
    public const string DeviceTypeId = "F149B57C-424E-4490-A4EC-D645D52B646C";
    public const string BrandName = "Unic";
    /// <summary>
    /// Public, static and mutable; RegisterSupportedCameras looks up its model name here by key, so
    /// removing the entry added in the static constructor makes that lookup throw
    /// KeyNotFoundException.
    /// </summary>
    public static Dictionary<Guid, string> ModelNames = new Dictionary<Guid, string>();

    #region Конструктор

    /// <summary>
    /// Runs once, before the first use of the type, so the model name is in ModelNames and in
    /// DeviceTypeRegistry before Initialize reads it.
    /// </summary>
    static MacroscopDevicePlugin()
    {
        ModelNames.Add(new Guid(DeviceTypeId), "UIP-250HD");

        // Создание списка соответствий GUID'а модели и строкового названии модели камеры
        foreach (Guid guid in ModelNames.Keys)
        {
            DeviceTypeRegistry.RegisterModel(guid, ModelNames[guid]);
        }
    }
    #endregion
    /// <summary>
    /// Builds a new Guid from a fixed string on each call; the values compare equal every time.
    /// </summary>
    public Guid Id
    {
        get { return new Guid("FDEEC569-7564-4B0E-928C-99645B5E2647"); }
    }

    public string Name
    {
        get { return BrandName; }
    }

    /// <summary>
    /// Fixed video-system name, independent of the brand and model strings.
    /// </summary>
    public string VideoSystemName
    {
        get
        {
            return "Macroscop";
        }
    }
    /// <summary>
    /// The log manager is set first so that logging done while registering, and later by the stream
    /// and PTZ classes through LogFacade, has a target.
    /// </summary>
    public void Initialize(IPluginHost host)
    {
        LogFacade.LogManager = host.GetCamerasLogManager();
        RegisterSupportedCameras(host);
    }

    /// <summary>
    /// The device type is registered before its media streams; each stream registration refers back
    /// to it through the same DeviceTypeGuid.
    /// </summary>
    private void RegisterSupportedCameras(IPluginHost host)  
    {
        DevType_RegInfo devTypeRegInfo = new DevType_RegInfo();
        devTypeRegInfo.DeviceTypeGuid = new Guid(DeviceTypeId);
        devTypeRegInfo.DevTypeModelName = ModelNames[devTypeRegInfo.DeviceTypeGuid];
        devTypeRegInfo.DevTypeBrandName = BrandName;
        // Declares PTZ support and PTZ control, which MacroscopPtzDevice implements.
        devTypeRegInfo.Capabilities = DevType_Capabilities.CX_PTZ | DevType_Capabilities.CX_PTZControl;
        
        // Factory the host calls for each camera connection; it fills StreamClasses by stream
        // format, MJPEG to MacroscopStreamFormat1, MPEG4 to Format2 and H264 to Format3.
        devTypeRegInfo.GetCameraService = (conParam, subParams) =>
                                        {
                                            CameraService ipDevice = new CameraService(conParam, subParams);
                                            // A format outside these three leaves the Primary
                                            // entry unset, so no stream class is chosen for it
                                            // here.
                                            if (subParams[0].StreamFormat == VideoStreamFormats.MJPEG)
                                            {
                                                ipDevice.StreamClasses[ChannelStreamTypes.Primary] = typeof(MacroscopStreamFormat1);
                                            }
                                            else if (subParams[0].StreamFormat == VideoStreamFormats.MPEG4)
                                            {
                                                ipDevice.StreamClasses[ChannelStreamTypes.Primary] = typeof(MacroscopStreamFormat2);
                                            }
                                            else if (subParams[0].StreamFormat == VideoStreamFormats.H264)
                                            {
                                                ipDevice.StreamClasses[ChannelStreamTypes.Primary] = typeof(MacroscopStreamFormat3);
                                            }
                                            // The secondary stream is configured only when exactly
                                            // two sub-stream parameter sets arrive; any other
                                            // length leaves Secondary unset.
                                            if (subParams.Length == 2)
                                            {
                                                if (subParams[1].StreamFormat == VideoStreamFormats.MJPEG)
                                                {
                                                    ipDevice.StreamClasses[ChannelStreamTypes.Secondary] = typeof(MacroscopStreamFormat1);
                                                }
                                                else if (subParams[1].StreamFormat == VideoStreamFormats.MPEG4)
                                                {
                                                    ipDevice.StreamClasses[ChannelStreamTypes.Secondary] = typeof(MacroscopStreamFormat2);
                                                }
                                                else if (subParams[1].StreamFormat == VideoStreamFormats.H264)
                                                {
                                                    ipDevice.StreamClasses[ChannelStreamTypes.Secondary] = typeof(MacroscopStreamFormat3);
                                                }
                                            }
                                            return ipDevice;
                                        };
        
        // Sends one sub-stream's settings to the camera through the static SetCameraSettings of
        // the class that matches its format.
        devTypeRegInfo.SetDeviceParameters = (conParams, subParams) =>
        {
            if (subParams.StreamFormat == VideoStreamFormats.MJPEG)
            {
                // вызов функции, которая настраивает видеопоток MJPEG
                MacroscopStreamFormat1.SetCameraSettings(conParams, subParams);
            }
            else if (subParams.StreamFormat == VideoStreamFormats.MPEG4)
            {
                // вызов функции, которая настраивает видеопоток MPEG
                MacroscopStreamFormat2.SetCameraSettings(conParams, subParams);
            }
            else if (subParams.StreamFormat == VideoStreamFormats.H264)
            {
                // вызов функции, которая настраивает видеопоток H264
                MacroscopStreamFormat3.SetCameraSettings(conParams, subParams);
            }
            // Returns true whatever the format, including one that matched no branch and sent
            // nothing.
            return true;
        };

        // The three stream registrations below differ only in StreamFormat; each allows a primary
        // and a secondary stream over TCP.
        host.RegisterDevType(devTypeRegInfo);

        // регистрация видеопотока MJPEG

        MediaStream_RegInfo mediaStreamInfo = new MediaStream_RegInfo();
        mediaStreamInfo.DeviceTypeGuid = new Guid(DeviceTypeId);
        mediaStreamInfo.StreamFormat = VideoStreamFormats.MJPEG;
        mediaStreamInfo.ConnectionType = NetworkConnectionTypes.ConnetionType_TCP;
        mediaStreamInfo.Capabilities.SupportedStreamTypes = ChannelStreamTypes.Primary | ChannelStreamTypes.Secondary;
        // Both parameter arrays have two elements left at their default values.
        mediaStreamInfo.Capabilities.SupportedExtraParameters = new DeviceParameters[2];
        mediaStreamInfo.Capabilities.SupportedDeviceParameters = new DeviceParameters[2];
        host.RegisterMediaStreamInfo(mediaStreamInfo);

        // регистрация видеопотока MPEG4
        MediaStream_RegInfo mediaStreamInfoMpeg4 = new MediaStream_RegInfo();
        mediaStreamInfoMpeg4.DeviceTypeGuid = new Guid(DeviceTypeId);
        mediaStreamInfoMpeg4.StreamFormat = VideoStreamFormats.MPEG4;
        mediaStreamInfoMpeg4.ConnectionType = NetworkConnectionTypes.ConnetionType_TCP;
        mediaStreamInfoMpeg4.Capabilities.SupportedStreamTypes = ChannelStreamTypes.Primary | ChannelStreamTypes.Secondary;
        mediaStreamInfoMpeg4.Capabilities.SupportedExtraParameters = new DeviceParameters[2];
        mediaStreamInfoMpeg4.Capabilities.SupportedDeviceParameters = new DeviceParameters[2];
        host.RegisterMediaStreamInfo(mediaStreamInfoMpeg4);

        // регистрация видеопотока H264
        MediaStream_RegInfo mediaStreamInfoH264 = new MediaStream_RegInfo();
        mediaStreamInfoH264.DeviceTypeGuid = new Guid(DeviceTypeId);
        mediaStreamInfoH264.StreamFormat = VideoStreamFormats.H264;
        mediaStreamInfoH264.ConnectionType = NetworkConnectionTypes.ConnetionType_TCP;
        mediaStreamInfoH264.Capabilities.SupportedStreamTypes = ChannelStreamTypes.Primary | ChannelStreamTypes.Secondary;
        mediaStreamInfoH264.Capabilities.SupportedExtraParameters = new DeviceParameters[2];
        mediaStreamInfoH264.Capabilities.SupportedDeviceParameters = new DeviceParameters[2];
        host.RegisterMediaStreamInfo(mediaStreamInfoH264);
    }

}

#region TYPE

#region FOR_MIC

/// <summary>
/// Stream provider that reads the RTSP port from the camera's network settings page and chooses the
/// stream path by stream type.
/// </summary>
public class MacroscopFrameProvider : BaseAvStreamProvider
{
    public MacroscopFrameProvider(ConnectionParameters conParams, SubStreamParameters subParams) :
        base(conParams, subParams)
    {
        // Streaming is switched off on StreamOptions2 as soon as the provider is built.
        StreamOptions2.SetStreaming(false);
    }

    /// <summary>
    /// Falls back to port 554 when the page can't be fetched or parsed, so callers always get a
    /// port.
    /// </summary>
    protected override int GetRtspPort()
    {
        int rtspPort;
        try
        {
            // The response is a dictionary whose keys are scanned as raw lines of the HTML page.
            Dictionary<string, string> cgiParams = CameraHttpClient.GetRequest(_uPwDefaults, String.Format("http://{0}{1}", conParams.Address, "/manager/network.html"));
            string desStr = "";
            // Takes the first key containing the NET_RTSPPORT input element; if no key matches,
            // desStr stays empty and is passed on as is.
            foreach (string key in cgiParams.Keys)
            {
                if (key.Contains("<td><input name=\"NET_RTSPPORT\" id=\"NET_RTSPPORT\""))
                {
                    desStr = key;
                    break;
                }
            }
            // Takes the text between the double quotes after "value=", e.g. a fragment with
            // value="8554" gives "8554".
            desStr = HeaderValueReader.GetValue(desStr, "value=", new char[] { '"' }, new char[] { '"' });
            // Any text that doesn't parse as an int, such as an empty string, gives 554.
            if (!Int32.TryParse(desStr, out rtspPort))
            {
                rtspPort = 554;
                return rtspPort;
            }
            else return rtspPort;
        }
        catch (Exception ex)
        {
            // Any exception while fetching or reading the page is logged with its message, and the
            // method still returns 554.
            Logger.Log("Ошибка при попытке получить RTSP-порт через GET-запрос. Возможно требуется изменить прошивку камеры на V1.103A-006. По умолчанию установлен порт 554" + ex.Message);
            rtspPort = 554;
            return rtspPort;
        }
    }

    /// <summary>
    /// Only Primary and FirstSecondary stream types get a path; any other type returns null.
    /// </summary>
    protected override string BuildStreamPath()
    {
        string exWithParams = null;
        if (subParams.StreamType == StreamTypes.Primary)
            exWithParams = GetPrimaryStreamEx();
        else if (subParams.StreamType == StreamTypes.FirstSecondary)
            exWithParams = GetSubStreamPath();
        // With sound on, "+audio1" is appended to queryString, which is separate from the returned
        // path.
        if (conParams.IsSoundOn)
            queryString += "+audio1";
        return exWithParams;
    }

    protected override string GetPrimaryStreamEx()
    {
        return "/video1";
    }

    protected override string GetSubStreamPath()
    {
        return "/video1s";
    }


    /// <summary>
    /// Runs the resolution step and then the frame-rate step; each is skipped when the camera's own
    /// setting is to be used, and each posts one command to /myEgi.egi and logs the request and
    /// reply.
    /// </summary>
    public static void SetCameraSettings(ConnectionParameters conParams, SubStreamParameters subParams)
    {
        // устанавливаем разрешение
        NetworkCredential _uPwDefaults = new NetworkCredential(conParams.Login, conParams.Password);
        string address = NetworkAddressHelper.GetAddress(conParams.Address, AddressPart.ADDRESS, conParams.Address);
        int port = int.Parse(NetworkAddressHelper.GetAddress(conParams.Address, AddressPart.PORT, "80"));
        string answer = null;
        string requestUri = null;
        // The resolution is sent as a numeric code picked by width and height bands.
        if (!subParams.IsUsingCamResolutionSetting)
        {
            string res = ResolutionFormatter.GetStringRepresentation(subParams.VideoResolution);
            // The width is read from index 3 up to the first "x" and the height from after it, so
            // the string must have three leading characters before the width digits; otherwise
            // int.Parse throws.
            int xPos = res.IndexOf("x");
            int stWidth = int.Parse(res.Substring(3, xPos - 3));
            int stHeight = int.Parse(res.Substring(xPos + 1, res.Length - xPos - 1));
            // The bands are tested in order and the first match wins. For example, 1280x720 gives
            // "16", 704x576 gives "8" and 1920x1080 gives "17". A size matching no band, such as
            // 320x240, keeps "0", the same code as 720–799 by 480–575.
            string cmdString = "0";
            if (stWidth >= 352 && stWidth < 640 && stHeight >= 240 && stHeight < 288) cmdString = "3";
            else if (stWidth >= 352 && stWidth < 640 && stHeight >= 288 && stHeight < 480) cmdString = "7";
            else if (stWidth >= 352 && stWidth < 640 && stHeight >= 480 && stHeight < 576) cmdString = "2";
            else if (stWidth >= 352 && stWidth < 640 && stHeight >= 576) cmdString = "6";
            else if (stWidth >= 640 && stWidth < 720 && stHeight >= 480) cmdString = "8";
            else if (stWidth >= 720 && stWidth < 800 && stHeight >= 240 && stHeight < 288) cmdString = "1";
            else if (stWidth >= 720 && stWidth < 800 && stHeight >= 288 && stHeight < 480) cmdString = "5";
            else if (stWidth >= 720 && stWidth < 800 && stHeight >= 480 && stHeight < 576) cmdString = "0";
            else if (stWidth >= 720 && stWidth < 800 && stHeight >= 576 && stHeight < 600) cmdString = "4";
            else if (stWidth >= 800 && stWidth < 1024 && stHeight >= 600 && stHeight < 768) cmdString = "9";
            else if (stWidth >= 1024 && stWidth < 1280 && stHeight >= 768) cmdString = "10";
            else if (stWidth >= 1280 && stWidth < 1440 && stHeight >= 720 && stHeight < 960) cmdString = "16";
            else if (stWidth >= 1280 && stWidth < 1440 && stHeight >= 960 && stHeight < 1024) cmdString = "11";
            else if (stWidth >= 1280 && stWidth < 1440 && stHeight >= 1024) cmdString = "12";
            else if (stWidth >= 1440 && stWidth < 1600 && stHeight >= 900) cmdString = "13";
            else if (stWidth >= 1600 && stWidth < 1680 && stHeight >= 900) cmdString = "14";
            else if (stWidth >= 1680 && stWidth < 1920 && stHeight >= 1050 && stHeight < 1080) cmdString = "15";
            else if (stWidth >= 1920 && stHeight >= 1080) cmdString = "17";
            // The command is posted as ASCII form text "VID_RESOLUTION=<code>"; the reply is only
            // logged, not checked.
            requestUri = String.Format("http://{0}/myEgi.egi", conParams.Address);
            answer = CameraHttpClient.SendRequest(_uPwDefaults, requestUri, "VID_RESOLUTION=" + cmdString, System.Text.Encoding.ASCII);
            Logger.Log("Смена разрешения." + Environment.NewLine + "Запрос: " + requestUri + Environment.NewLine + "Ответ: " + Environment.NewLine + answer);
        }
        // Frame rate maps to a descending code: 30 gives "0", 25 gives "1" and so on down to 1,
        // which gives "11".
        if (!subParams.IsUsingCamFrameRateSetting)
        {
            string cmndForCam = "0";
            switch (subParams.LiveFrameRate)
            {
                case 1:
                    {
                        cmndForCam = "11";
                        break;
                    }
                case 2:
                    {
                        cmndForCam = "10";
                        break;
                    }
                case 3:
                    {
                        cmndForCam = "9";
                        break;
                    }
                case 4:
                    {
                        cmndForCam = "8";
                        break;
                    }
                case 5:
                    {
                        cmndForCam = "7";
                        break;
                    }
                case 6:
                    {
                        cmndForCam = "6";
                        break;
                    }
                case 8:
                    {
                        cmndForCam = "5";
                        break;
                    }
                case 10:
                    {
                        cmndForCam = "4";
                        break;
                    }
                case 15:
                    {
                        cmndForCam = "3";
                        break;
                    }
                case 20:
                    {
                        cmndForCam = "2";
                        break;
                    }
                case 25:
                    {
                        cmndForCam = "1";
                        break;
                    }
                case 30:
                    {
                        cmndForCam = "0";
                        break;
                    }
                // Rates not listed, such as 7 or 12, fall back to "0", the same code as 30.
                default:
                    {
                        cmndForCam = "0";
                        break;
                    }
            }
            // Posted the same way as the resolution command, as "VID_FRAMERATE=<code>".
            requestUri = String.Format("http://{0}/myEgi.egi", conParams.Address);
            answer = CameraHttpClient.SendRequest(_uPwDefaults, requestUri, "VID_FRAMERATE=" + cmndForCam, System.Text.Encoding.ASCII);
            Logger.Log("Смена фпс." + Environment.NewLine + "Запрос: " + requestUri + Environment.NewLine + "Ответ: " + Environment.NewLine + answer);
        }

    }
}

#endregion
#region FOR_PTZDEVICE

/// <summary>
/// PTZ controller that builds camera PTZ URLs. Single commands are sent directly. Continuous moves,
/// zoom and focus run through one background transfer, which a new command keeps alive and Stop or
/// CleanUp ends.
/// </summary>
public class MacroscopPtzDevice : PtzControllerBase
{
    /// <summary>
    /// Background transfer thread for continuous commands; null means none is running, and the next
    /// continuous command starts one.
    /// </summary>
    Thread trTr = null;
    /// <summary>
    /// The request that the running transfer sends; continuous commands replace its _params under
    /// its _locker instead of starting a new thread.
    /// </summary>
    PtzCommandRequest ptzmt;
    public MacroscopPtzDevice(string address, string login, string password) :
            base(address, login, password)
    {
        // таймаут в секундах, после которого останавливается контроллер, поворачивающий камеру
        // максимальное значение - 30сек
        base.SetPtzTimeOut(20);
    }

    /// <summary>
    /// Pan and tilt step moves are allowed in all eight directions; zoom and focus are declared as
    /// continuous.
    /// </summary>
    public override void ConfigureCapabilities()
    {
        PtzCapabilities.ZoomSupports =
            PtzCapabilities.AutoFocusSupports =
            PtzCapabilities.ManualFocusSupports = true;
        PtzCapabilities.ContiniousZoomSupports = true; // камера поддерживает непрерывный зум
        PtzCapabilities.HomePositionSupports = true;
        PtzCapabilities.ContiniousFocusSupports = true;
        PtzCapabilities.SupportedStepMoveDirections = PanTiltDirection.Left | PanTiltDirection.LeftDown | PanTiltDirection.LeftUp
                        | PanTiltDirection.Right | PanTiltDirection.RightDown | PanTiltDirection.RightUp
                        | PanTiltDirection.Up | PanTiltDirection.Down;
    }

    /// <summary>
    /// Ends the continuous-command thread without sending a stop command to the camera.
    /// </summary>
    public override void CleanUp()
    {
        if (trTr != null)
        {
            ThreadAborter.Terminate(trTr);
            trTr = null;
        }
    }

    /// <summary>
    /// Returns the presetNames array, whose element is also what SetPresetPosition sends for an
    /// index.
    /// </summary>
    public override string[] GetPresetsNames()
    {
        return presetNames;
    }

    /// <summary>
    /// The preset is sent by name, not by number; an index outside presetNames throws
    /// IndexOutOfRangeException.
    /// </summary>
    public override void SetPresetPosition(int presetIndex)
    {
        CameraHttpClient.SendRequest(base.GetCredentials(), string.Format("{0}httpapi/SendPTZ?action=sendptz&PTZ_CHANNEL=1&PTZ_PRESETGOTO={1}", base.GetBaseUrl(), presetNames[presetIndex]));
    }


    /// <summary>
    /// One-shot request; it doesn't touch the continuous-command thread.
    /// </summary>
    public override void MoveToHome()
    {
        CameraHttpClient.SendRequest(base.GetCredentials(), string.Format("{0}httpapi/SendPTZ?action=sendptz&PTZ_CHANNEL=1&PTZ_MOVE=home", base.GetBaseUrl()));

    }


    /// <summary>
    /// Ends the thread first so the stop command isn't followed by a queued continuous command,
    /// then tells the camera to stop.
    /// </summary>
    public override void Stop()
    {
        if (trTr != null)
        {
            // Clearing the field makes the next continuous command create a new request and
            // thread.
            ThreadAborter.Terminate(trTr);
            trTr = null;
        }
        CameraHttpClient.SendRequest(base.GetCredentials(), string.Format("{0}httpapi/SendPTZ?action=sendptz&PTZ_CHANNEL=1&PTZ_MOVE=stop", base.GetBaseUrl()));

    }

    /// <summary>
    /// Sends one move URL at once, outside the background transfer.
    /// </summary>
    public override void StepMove(int asisYaw, int asisPitch)
    {
        string[] pl = GetMoveToPositionParams(asisYaw, asisPitch);
        CameraHttpClient.SendRequest(base.GetCredentials(), pl[0]);
    }
    /// <summary>
    /// The first call starts the transfer with the move URL; later calls only swap in the new URL,
    /// e.g. a change of direction while the same thread keeps sending.
    /// </summary>
    protected override void DoStepMove(int asisYaw, int asisPitch)
    {
        string[] pl = GetMoveToPositionParams(asisYaw, asisPitch);
        if (trTr == null)
        {
            ptzmt = new PtzCommandRequest(base.GetCredentials(), pl);
            trTr = CameraHttpClient.StartTransfer(ptzmt);
        }
        else
            lock (ptzmt._locker)
            {
                // Replaced under _locker so the transfer thread never sees a half-set command
                // list.
                ptzmt._params = pl;
            }
    }
    /// <summary>
    /// Same start-or-swap pattern as DoStepMove, with a zoom-in URL.
    /// </summary>
    protected override void ContinuousZoomIn(int aSpeed)
    {
        string[] CmdParams = GetZoomParams(aSpeed, ZoomAction.ZoomIn);
        if (trTr == null)
        {
            ptzmt = new PtzCommandRequest(base.GetCredentials(), CmdParams);
            trTr = CameraHttpClient.StartTransfer(ptzmt);
        }
        else
            lock (ptzmt._locker)
            {
                ptzmt._params = CmdParams;
            }

    }
    /// <summary>
    /// Same start-or-swap pattern, with a zoom-out URL.
    /// </summary>
    protected override void ContinuousZoomOut(int aSpeed)
    {
        string[] CmdParams = GetZoomParams(aSpeed, ZoomAction.ZoomOut);
        if (trTr == null)
        {
            ptzmt = new PtzCommandRequest(base.GetCredentials(), CmdParams);
            trTr = CameraHttpClient.StartTransfer(ptzmt);
        }
        else
            lock (ptzmt._locker)
            {
                ptzmt._params = CmdParams;
            }

    }
    /// <summary>
    /// One-shot request that turns on auto focus.
    /// </summary>
    public override void SetAutoFocus()
    {
        CameraHttpClient.SendRequest(base.GetCredentials(), String.Format("{0}httpapi/SendPTZ?action=sendptz&PTZ_CHANNEL=1&PTZ_FOCUSAUTO=1", base.GetBaseUrl()));
    }
    /// <summary>
    /// Same start-or-swap pattern, with a focus-near URL.
    /// </summary>
    protected override void ContinuousFocusNear(int aSpeed)
    {
        string[] CmdParams = GetPTZActionParams(aSpeed, PtzAction.StepFocusNear);
        if (trTr == null)
        {
            ptzmt = new PtzCommandRequest(base.GetCredentials(), CmdParams);
            trTr = CameraHttpClient.StartTransfer(ptzmt);
        }
        else
            lock (ptzmt._locker)
            {
                ptzmt._params = CmdParams;
            }

    }
    /// <summary>
    /// Same start-or-swap pattern, with a focus-far URL.
    /// </summary>
    protected override void ContinuousFocusFar(int aSpeed)
    {
        string[] CmdParams = GetPTZActionParams(aSpeed, PtzAction.StepFocusFar);
        if (trTr == null)
        {
            ptzmt = new PtzCommandRequest(base.GetCredentials(), CmdParams);
            trTr = CameraHttpClient.StartTransfer(ptzmt);
        }
        else
            lock (ptzmt._locker)
            {
                ptzmt._params = CmdParams;
            }
    }

    /// <summary>
    /// Returns a one-element array holding a move URL chosen by the signs of yaw and pitch;
    /// positive yaw is right and positive pitch is up.
    /// </summary>
    private string[] GetMoveToPositionParams(int aYaw, int aPitch)
    {
        string[] url = new string[1];
        int speedPan = 0, speedTilt = 0;
        // A zero axis keeps speed 0 and drops that axis from the direction.
        if (aYaw != 0)
        {
            // Integer scaling of a magnitude to a camera speed: 1 to 11 give 1, 12 gives 2 and 100
            // gives 10.
            speedPan = (10 + Math.Abs(aYaw)) / 11;
        }
        if (aPitch != 0)
        {
            speedTilt = (10 + Math.Abs(aPitch)) / 11;
        }
        // Diagonals carry both speeds and single axes carry one; if both inputs are zero, no
        // branch matches and url[0] stays null.
        if (aYaw > 0 && aPitch > 0) url[0] = String.Format("{0}httpapi/SendPTZ?action=sendptz&PTZ_CHANNEL=1&PTZ_MOVE=rightup,{1},{2}&PTZ_TIMEOUT=100", base.GetBaseUrl(), speedPan, speedTilt);
        else if (aYaw > 0 && aPitch < 0) url[0] = String.Format("{0}httpapi/SendPTZ?action=sendptz&PTZ_CHANNEL=1&PTZ_MOVE=rightdown,{1},{2}&PTZ_TIMEOUT=100", base.GetBaseUrl(), speedPan, speedTilt);
        else if (aYaw < 0 && aPitch > 0) url[0] = String.Format("{0}httpapi/SendPTZ?action=sendptz&PTZ_CHANNEL=1&PTZ_MOVE=leftup,{1},{2}&PTZ_TIMEOUT=100", base.GetBaseUrl(), speedPan, speedTilt);
        else if (aYaw < 0 && aPitch < 0) url[0] = String.Format("{0}httpapi/SendPTZ?action=sendptz&PTZ_CHANNEL=1&PTZ_MOVE=leftdown,{1},{2}&PTZ_TIMEOUT=100", base.GetBaseUrl(), speedPan, speedTilt);
        else if (aYaw > 0 && aPitch == 0) url[0] = String.Format("{0}httpapi/SendPTZ?action=sendptz&PTZ_CHANNEL=1&PTZ_MOVE=right,{1}&PTZ_TIMEOUT=100", base.GetBaseUrl(), speedPan);
        else if (aYaw < 0 && aPitch == 0) url[0] = String.Format("{0}httpapi/SendPTZ?action=sendptz&PTZ_CHANNEL=1&PTZ_MOVE=left,{1}&PTZ_TIMEOUT=100", base.GetBaseUrl(), speedPan);
        else if (aYaw == 0 && aPitch > 0) url[0] = String.Format("{0}httpapi/SendPTZ?action=sendptz&PTZ_CHANNEL=1&PTZ_MOVE=up,{1}&PTZ_TIMEOUT=100", base.GetBaseUrl(), speedTilt);
        else if (aYaw == 0 && aPitch < 0) url[0] = String.Format("{0}httpapi/SendPTZ?action=sendptz&PTZ_CHANNEL=1&PTZ_MOVE=down,{1}&PTZ_TIMEOUT=100", base.GetBaseUrl(), speedTilt);
        // Each URL sets PTZ_TIMEOUT=100.
        return url;
    }
    /// <summary>
    /// Builds a one-element zoom URL; any action other than ZoomIn is treated as zoom out.
    /// </summary>
    private string[] GetZoomParams(int speed, ZoomAction zoomAction)
    {
        // Same speed scaling as for moves, but without a zero check, so a speed of 0 sends speed 0
        // (10 / 11 = 0).
        int zoomSpeed = (10 + Math.Abs(speed)) / 11;
        string[] url = new string[1];
        if (zoomAction == ZoomAction.ZoomIn)
        {
            url[0] = String.Format("{0}httpapi/SendPTZ?action=sendptz&PTZ_CHANNEL=1&PTZ_MOVE=zoomin,{1}&PTZ_TIMEOUT=100", base.GetBaseUrl(), zoomSpeed);
        }
        else
        {
            url[0] = String.Format("{0}httpapi/SendPTZ?action=sendptz&PTZ_CHANNEL=1&PTZ_MOVE=zoomout,{1}&PTZ_TIMEOUT=100", base.GetBaseUrl(), zoomSpeed);
        }
        return url;
    }

    /// <summary>
    /// Builds a one-element focus URL; any action other than StepFocusNear gives focus far.
    /// </summary>
    private string[] GetPTZActionParams(int speed, PtzAction ptzAction)
    {
        // Reuses the zoom speed scaling, e.g. 55 becomes 5.
        int zoomSpeed = (10 + Math.Abs(speed)) / 11;
        string[] url = new string[1];
        if (ptzAction == PtzAction.StepFocusNear)
        {
            url[0] = String.Format("{0}httpapi/SendPTZ?action=sendptz&PTZ_CHANNEL=1&PTZ_MOVE=focusnear,{1}&PTZ_TIMEOUT=100", base.GetBaseUrl(), zoomSpeed);
        }
        else
        {
            url[0] = String.Format("{0}httpapi/SendPTZ?action=sendptz&PTZ_CHANNEL=1&PTZ_MOVE=focusfar,{1}&PTZ_TIMEOUT=100", base.GetBaseUrl(), zoomSpeed);
        }
        return url;
    }

}
#endregion

#endregion
