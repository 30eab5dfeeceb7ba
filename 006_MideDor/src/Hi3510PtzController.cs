using System;
using System.Threading;

public class Hi3510PtzController : PtzControllerBase
{
    private Thread moveThread;

    public Hi3510PtzController(string address, string login, string password)
        : base(address, login, password) { }
    public override void Initialize() { }
    public override string[] GetPresetsNames() { return null; }
    public override void SetPresetPosition(int preset) { }

    public override void Stop()
    {
        if (moveThread != null) 
        { ThreadHelper.AbortThread(moveThread); moveThread = null; } 
        string[] commands = BuildCommands(0, 0);
        HttpHelper3.SendGetRequest(base.GetCredentials(), commands[0]);
    }

    protected override void Move(int pan, int tilt)
    {
        string[] commands = BuildCommands(pan, tilt);
        if (commands.Length == 1)
        { HttpHelper3.SendGetRequest(base.GetCredentials(), commands[0]); return; }
        if (moveThread == null) 
        { 
            moveThread = new Thread(MoveLoop, 1024 * 100) { IsBackground = true };
            moveThread.Start(commands);
        }
    }

    private void MoveLoop(object state)
    {
        try
        {
            string[] commands = (string[])state;
            while (true)
            {
                foreach (string command in commands)
                {
                    HttpHelper3.SendGetRequest(base.GetCredentials(), command);
                    ThreadHelper.Sleep(500);
                }
            }
        }
        catch (Exception ex)
        {
            Logger.ErrorException(ex, "Ошибка в потоке выполнения PTZ-команд для эмуляции непрерывного движения");
        }
    }

    private string[] BuildCommands(int pan, int tilt)
    {
        string ptzPath = "web/cgi-bin/hi3510/ptzctrl.cgi?-step=0&-act=";
        int count = 0;
        if (pan != 0) count++;
        if (tilt != 0) count++;
        if (pan == 0 && tilt == 0) count++;
        string[] commands = null;
        if (count == 2)
        {
            commands = new string[count];
            if (pan > 0 && tilt > 0)
            { commands[0] = string.Format("{0}{1}right", base.GetBaseUrl(), ptzPath); commands[1] = string.Format("{0}{1}up", base.GetBaseUrl(), ptzPath); }
            else if (pan > 0 && tilt < 0)
            { commands[0] = string.Format("{0}{1}right", base.GetBaseUrl(), ptzPath); commands[1] = string.Format("{0}{1}down", base.GetBaseUrl(), ptzPath); }
            else if (pan < 0 && tilt > 0)
            { commands[0] = string.Format("{0}{1}left", base.GetBaseUrl(), ptzPath); commands[1] = string.Format("{0}{1}up", base.GetBaseUrl(), ptzPath); }
            else if (pan < 0 && tilt < 0)
            { commands[0] = string.Format("{0}{1}left", base.GetBaseUrl(), ptzPath); commands[1] = string.Format("{0}{1}down", base.GetBaseUrl(), ptzPath); }
        }
        if (count == 1)
        {
            commands = new string[count];
            if (pan > 0 && tilt == 0)
            { commands[0] = string.Format("{0}{1}right", base.GetBaseUrl(), ptzPath); }
            else if (pan < 0 && tilt == 0)
            { commands[0] = string.Format("{0}{1}left", base.GetBaseUrl(), ptzPath); }
            else if (pan == 0 && tilt > 0)
            { commands[0] = string.Format("{0}{1}up", base.GetBaseUrl(), ptzPath); }
            else if (pan == 0 && tilt < 0)
            { commands[0] = string.Format("{0}{1}down", base.GetBaseUrl(), ptzPath); }
            else if (pan == 0 && tilt == 0)
            { commands[0] = string.Format("{0}{1}stop", base.GetBaseUrl(), ptzPath); }
        }
        return commands;
    }
}
