/*
 * Builds the XML bodies of pan-tilt, preset, point, area-zoom, zoom and focus commands. The
 * constructor computes a credentials block once from login, password and authentication id. Every
 * public builder formats its own ptzevent fragment and passes it to WrapInContentRoot, which puts
 * that block first and encloses both in a contentroot element. Enum actions become device verbs
 * through one shared lookup table, and an action with no entry throws KeyNotFoundException.
 */
using System;
using System.Collections.Generic;
using System.Security;
using Gardalor;
using Basic.Device.Ptz.Enums;

class KedacomPtzCommandBuilder
{
    /// <summary>
    /// Keys are boxed enum values from three enum types, so a lookup matches on both type and
    /// value; FocusAction.MoveStop and PtzAction.MoveStop are separate keys with different verbs.
    /// </summary>
    private static readonly Dictionary<Enum, string> ActionNames = new Dictionary<Enum, string>
     {
         {PtzAction.MoveLeft,            "moveleft"},
         {PtzAction.MoveLeftUp,          "move_leftup"},
         {PtzAction.MoveUp,              "moveup"},
         {PtzAction.MoveRightUp,         "move_rightup"},
         {PtzAction.MoveRight,           "moveright"},
         {PtzAction.MoveRightDown,       "move_rightdown"},
         {PtzAction.MoveDown,            "movedown"},
         {PtzAction.MoveLeftDown,        "move_leftdown"},
         {PtzAction.MoveStop,            "movestop"},
         {ZoomAction.ZoomIn,             "zoomtele"},
         {ZoomAction.ZoomOut,            "zoomwide"},
         {ZoomAction.ZoomStop,           "zoomstop"},
         {FocusAction.FocusAuto,         "focusauto"},
         {FocusAction.FocusIn,           "focusnear"},
         {FocusAction.FocusOut,          "focusfar"},
         {FocusAction.MoveStop,          "focusstop"}
     };
    
    /// <summary>
    /// Computed once in the constructor and inserted unchanged into every command, so a builder is
    /// tied to one login, password and authentication id.
    /// </summary>
    private readonly string _credentialsXml;

    public KedacomPtzCommandBuilder(string login, string passWord, string authentificationId)
    {
        _credentialsXml = BuildCredentialsXml(login, passWord, authentificationId);
    }
    
    public string BuildPanTiltCommand(PtzAction action, int panSpeed, int tiltSpeed)
    {
        string actionName;

        if (!ActionNames.TryGetValue(action, out actionName))
        {
            throw new KeyNotFoundException(string.Format("There's no Pan / Tilt command associated with Action: {0}", action));
        }
        // Only the verb is looked up; speeds are formatted as given, and direction is carried by
        // the verb, so callers pass magnitudes.
        string ptzCmd = string.Format("<ptzevent>{0}</ptzevent><panspeed>{1}</panspeed><tilspeed>{2}</tilspeed>", actionName, panSpeed, tiltSpeed);
        string completePtzCmd = WrapInContentRoot(ptzCmd);

        return completePtzCmd;
    }

    public string BuildPresetLoadCommand(int presetNumber)
    {
        string ptzCmd = string.Format("<ptzevent>preset_load</ptzevent><preset>{0}</preset>", presetNumber);
        string completePtzCmd = WrapInContentRoot(ptzCmd);

        return completePtzCmd;
    }

    public string BuildGoToPointCommand(int x, int y)
    {
        string ptzCmd = string.Format("<ptzevent>gotopoint</ptzevent><x>{0}</x><y>{1}</y>", x, y);
        string completePtzCmd = WrapInContentRoot(ptzCmd);

        return completePtzCmd;
    }

    public string BuildZoomAreaCommand(int x, int y, int width, int height)
    {
        // Width and height come first in the argument list because their elements come first in
        // the format string; x and y follow.
        string ptzCmd = string.Format("<ptzevent>zoompart</ptzevent><zoomwidth>{0}</zoomwidth>" +
            "<zoomheight>{1}</zoomheight><x>{2}</x><y>{3}</y>", width, height, x, y);
        string completePtzCmd = WrapInContentRoot(ptzCmd);

        return completePtzCmd;
    }
    
    public string BuildZoomCommand(ZoomAction action, int zoomSpeed)
    {
        string cmd = BuildIspCommand(action, zoomSpeed);
        return cmd;
    }

    public string BuildFocusCommand(FocusAction action, int focusSpeed)
    {
        string cmd = BuildIspCommand(action, focusSpeed);
        return cmd; 
    }

    #region private methods
    private string BuildIspCommand(Enum action, int ispSpeed)
    {
        string actionName;

        if (!ActionNames.TryGetValue(action, out actionName))
        {
            throw new KeyNotFoundException(string.Format("There's no Zoom / Focus command associated with Action: {0}", action));
        }

        // Zoom and focus share the single ispspeed element; stop and auto-focus commands are sent
        // with speed 0.
        string ptzCmd = string.Format("<ptzevent>{0}</ptzevent><ispspeed>{1}</ispspeed>", actionName, ispSpeed);
        string completePtzCmd = WrapInContentRoot(ptzCmd);

        return completePtzCmd;
    }

    private string WrapInContentRoot(string ptzCmd)
    {
        // The credentials sit before ptzparam and outside its default namespace, so only the
        // command fragment is in that namespace.
        return string.Format("<contentroot>{0}" +
                "<ptzparam xmlns=\"http://www.kedacom.com/ver10/XMLSchema\" version=\"1.0\">{1}</ptzparam></contentroot>",
                _credentialsXml, ptzCmd);
    }
    
    private static string BuildCredentialsXml(string login, string password, string authentificationId)
    {
        // The login is XML-escaped; the password is sent in its computed form and the
        // authentication id is inserted as received.
        string passWordEncrypted = ComputePassword(login, password, authentificationId);
        string resultXml =
            "<authenticationinfo type=\"7.0\">" +
                string.Format("<username>{0}</username>", SecurityElement.Escape(login)) +
                string.Format("<password>{0}</password>", passWordEncrypted) +
                string.Format("<authenticationid>{0}</authenticationid>", authentificationId) +
            "</authenticationinfo>";

        return resultXml;
    }

    private static string ComputePassword(string login, string password, string authentificationId)
    {
        // Joins the three values with commas, MD5-hashes that string, lowercases the hash, then
        // encrypts it to a hex string. The result depends on all three inputs, so a new
        // authentication id needs a new builder.
        string concated = string.Format("{0},{1},{2}", login, password, authentificationId);
        string md5 = MD5Helper.MD5Hash(concated).ToLower();
        string encrypted = PasswordEncryptor.EncryptToHexString(md5);

        return encrypted;
    }
    #endregion
}
