/*
 * Controls camera focus through HTTP GET requests. Reinitialization asks the camera whether it
 * reports a focus type, sets all three focus capability flags from that answer and caches the
 * reported focus mode. The near and far moves first switch the camera to manual mode and then send
 * a move command built by GetFocusCommand; the stop URL comes from GetContinuousCommand. Each
 * command code is a virtual property that the virtual BuildFocusCommandUrl wraps into a URL, so a
 * subclass can change both the codes and the endpoint.
 */
using System;
using System.Text.RegularExpressions;

using Basic.Logging;
using Basic.Data;
using Basic.Utils;
using Basic.Device.Ptz.Enums;

using Gardalor.RealTimeFrameProviding;
using Gardalor.Serialization;

using MideDor.DevCon.DLink.Models.DLink_NIPCA_Series.PTZ;

public class DLinkFocusControllerBase : DLinkPtzDevice
{
    protected virtual string FocusNearCode
    {
        get
        {
            return "0d00000000";
        }
    }


    protected virtual string FocusFarCode
    {
        get
        {
            return "0e00000000";
        }
    }

    protected virtual string FocusStopCode
    {
        get
        {
            return "0c00000000";
        }
    }

    protected virtual string AutoFocusCode
    {
        get
        {
            return "1200000000";
        }
    }

    protected virtual string ManualFocusCode
    {
        get
        {
            return "1300000000";
        }
    }        
  
    public DLinkFocusControllerBase(string address, string login, string password)
        : base(address, login, password) { }

    public override void Reinitialization()
    {
        // The capability check runs before base.Reinitialization, and on success it also leaves
        // the camera's current focus mode in _mode.
        Capabilities.ManualFocusSupports = Capabilities.AutoFocusSupports = Capabilities.ContiniousFocusSupports = CheckZoomingAndPanTilting();
        base.Reinitialization();
    } 

    /// <summary>
    /// Cached focus mode of the camera. It starts at Manual (0), so until the capability check
    /// stores the camera's value, a request for manual mode sends nothing.
    /// </summary>
    private DLink_6616_FocusMode _mode;

    protected override void FocusFarContinuous(int timeoutInMilleseconds)
    {
       
        // While ContinuousMoveActive is set, further near or far calls send nothing until the flag
        // is cleared.
        if (ContinuousMoveActive == false)
        {
            ContinuousMoveActive = true;
            SetFocusMode(DLink_6616_FocusMode.Manual);

            string cmd = GetFocusCommand(FocusAction.Far);
            HttpDeviceHelper.GetTextWithOptions(Credentials, cmd, false, true, null, "\r\n", true, 15000);    
        } 		 
    }

    protected override void FocusNearContinuous(int timeoutInMilleseconds)
    {
        if (ContinuousMoveActive == false)
        {
            ContinuousMoveActive = true;
            SetFocusMode(DLink_6616_FocusMode.Manual);

            string cmd = GetFocusCommand(FocusAction.Near);
            HttpDeviceHelper.GetTextWithOptions(Credentials, cmd, false, true, null, "\r\n", true, 15000);
        } 		 
    }

    public override void SetAutoFocus()
    {
        SetFocusMode(DLink_6616_FocusMode.Auto);
    }    

    protected override string GetContinuousCommand(DLink_NIPCA_ContinousPtzAction action)
    {
        // Maps the focus action value, which GetFocusCommand records, to the focus stop URL; all
        // other actions go to the base.
        if (action == DLink_NIPCA_ContinousPtzAction.FocusContinious)
        {
            return GetFocusCommand(FocusAction.Stop);
        }

        return base.GetContinuousCommand(action);
    }

    protected virtual string BuildFocusCommandUrl(string command)
    {
        return string.Format("http://{0}/vb.htm?ipncvisca={1}", Host, command);
    }

    protected string GetFocusCommand(FocusAction action)
    {
        string command = string.Empty;

        switch (action)
        {
            case FocusAction.Near:
                command = FocusNearCode;
                break;

            case FocusAction.Far:
                command = FocusFarCode;
                break;

            case FocusAction.Stop:
                command = FocusStopCode;
                break;
        }

        string url = BuildFocusCommandUrl(command);

        // Recorded for every action, stop included. An action other than Near, Far or Stop still
        // gets a URL, with an empty command.
        LastContinuousAction = DLink_NIPCA_ContinousPtzAction.FocusContinious;

        return url;
    }

    private void SetFocusMode(DLink_6616_FocusMode mode)
    {
        // Sends the mode command only when the mode changes. The cache is updated after the
        // request returns, so a request that throws leaves _mode as it was.
        if(_mode != mode)
        {
            string command = String.Empty;

            switch (mode)
            {
                case DLink_6616_FocusMode.Manual:
                    command = ManualFocusCode;
                    break;
                case DLink_6616_FocusMode.Auto:
                    command = AutoFocusCode;
                    break;                    
            }

            string url = BuildFocusCommandUrl(command);

            HttpDeviceHelper.GetTextWithOptions(Credentials, url, false, true, null, "\r\n", true, 15000);
            _mode = mode;
        }          
    }

    private bool CheckZoomingAndPanTilting()
    {
        try
        {
            //Определяем подержит ли камера управление фокусом
            string request = string.Format("http://{0}/config/focus_type.cgi?act=get", Host);
            string responseStr = HttpDeviceHelper.GetTextWithOptions(Credentials, request, false, true, null, "\r\n", false, 15000);

            if (!String.IsNullOrEmpty(responseStr))
            {
                // Takes the single digit after "type=". For a reply containing "type = 1" the
                // group is "1", _mode becomes Auto and the method returns true.
                Match match = Regex.Match(responseStr, @"type\s*=\s*(?<focusMode>\d)");
                if (String.IsNullOrEmpty(match.Groups["focusMode"].Value))
                {
                    return false;
                }

                int focusMode = Basic.ConvertHelper.StringToInt(match.Groups["focusMode"].Value, 0);

                _mode = (DLink_6616_FocusMode)focusMode;

                return true;
            }

            return false;
        }
        catch (System.Exception e)
        {
            // Any exception from the request or the parsing is logged, and the method reports no
            // focus support.
            Logger.Error(
                e,
                "Камера не поддерживает управление фокусом"
            );

            return false;
        }
    
    }

    private enum DLink_6616_FocusMode
    {
        Manual = 0,
        Auto = 1
    }
}
