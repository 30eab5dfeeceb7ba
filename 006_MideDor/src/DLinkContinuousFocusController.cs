/*
 * Supplies the focus commands for cameras driven through server_ptz.cgi: continuous focus moves of
 * plus and minus ten, a stop of zero, and autofocus on and off. The base class sends each one as
 * the query string that BuildFocusCommandUrl appends to the host.
 */
using Basic.Logging;
using Basic.Data;
using Basic.Utils;
using Basic.Device.Ptz.Enums;

using Gardalor.RealTimeFrameProviding;

public class DLinkContinuousFocusController : DLinkFocusControllerBase
{
    public DLinkContinuousFocusController(string address, string login, string password)
        : base(address, login, password) { }


    protected override string FocusStopCode
    {
        get
        {
            return "continuousfocusmove=0";
        }
    }

    protected override string FocusFarCode
    {
        get
        {
            return "continuousfocusmove=10";
        }
    }

    protected override string FocusNearCode
    {
        get
        {
            return "continuousfocusmove=-10";
        }
    }

    protected override string AutoFocusCode
    {
        get
        {
            return "autofocus=on";
        }
    }

    protected override string ManualFocusCode
    {
        get
        {
            return "autofocus=off";
        }
    }

    /// <summary>
    /// Puts the command text unchanged after the question mark, so each code property must already
    /// be a complete query string.
    /// </summary>
    protected override string BuildFocusCommandUrl(string command)
    {
        return string.Format("http://{0}/cgi-bin/server_ptz.cgi?{1}", Host, command);
    }
}
