/*
 * Drives a camera's pan and tilt over HTTP by turning the signs of pan and tilt into ptzctrl.cgi
 * request URLs. BuildCommands maps the pair to one direction or stop URL, or to two URLs for a
 * diagonal. MoveContinuous sends a single URL once, but for two URLs it starts a background thread
 * whose MoveLoop sends them in turn every 500 ms. Stop and each new move first end that thread, so
 * at most one loop runs at a time, and Stop then sends the stop URL. Presets and reinitialization
 * do nothing here.
 */
using System;
using System.Threading;

public class Hi3510PtzController : PtzControllerBase
{
    /// <summary>
    /// Thread that emulates a diagonal move; it is null whenever no loop is running.
    /// </summary>
    private Thread moveThread;

    public Hi3510PtzController(string address, string login, string password)
        : base(address, login, password) { }
    public override void Reinitialization() { }
    public override string[] GetPresetsNames() { return null; }
    public override void SetPresetPosition(int preset) { }

    public override void Stop()
    {
        if (moveThread != null) 
        { ThreadHelper.StopThread(moveThread); moveThread = null; } 
        string[] commands = BuildCommands(0, 0);
        HttpDeviceHelper.SendRequest(Credentials, commands[0]);
    }

    protected override void MoveContinuous(int pan, int tilt)
    {
        string[] commands = BuildCommands(pan, tilt);
        // The old loop is ended before anything is sent, so requests from two moves never
        // interleave.
        if (moveThread != null)
        { ThreadHelper.StopThread(moveThread); moveThread = null; }
        if (commands.Length == 1)
        { HttpDeviceHelper.SendRequest(Credentials, commands[0]); return; }
        if (moveThread == null) 
        { 
            // Stack size is 1024 * 100 = 102400 bytes, and IsBackground keeps the thread from
            // holding the process open.
            moveThread = new Thread(MoveLoop, 1024 * 100) { IsBackground = true };
            moveThread.Start(commands);
        }
    }

    private void MoveLoop(object state)
    {
        try
        {
            string[] commands = (string[])state;
            // The loop has no exit of its own: it ends only when an exception reaches the catch
            // below or the thread is ended from outside.
            while (true)
            {
                foreach (string command in commands)
                {
                    HttpDeviceHelper.SendRequest(Credentials, command);
                    ThreadHelper.SleepSafely(500);
                }
            }
        }
        catch (Exception ex)
        {
            Logger.WriteExceptionInfo(ex, "Ошибка в потоке выполнения PTZ-команд для эмуляции непрерывного движения");
        }
    }

    /// <summary>
    /// Only the signs matter, not the size. For example, pan 5 and tilt -3 give count 2 and the
    /// URLs right, then down, while pan 0 and tilt 0 give count 1 and the stop URL.
    /// </summary>
    private string[] BuildCommands(int pan, int tilt)
    {
        string ptzPath = "web/cgi-bin/hi3510/ptzctrl.cgi?-step=0&-act=";
        int count = 0;
        if (pan != 0) count++;
        if (tilt != 0) count++;
        // The all-zero case counts as one command so that it gets the stop URL.
        if (pan == 0 && tilt == 0) count++;
        string[] commands = null;
        if (count == 2)
        {
            commands = new string[count];
            if (pan > 0 && tilt > 0)
            { commands[0] = string.Format("{0}{1}right", BaseUrl, ptzPath); commands[1] = string.Format("{0}{1}up", BaseUrl, ptzPath); }
            else if (pan > 0 && tilt < 0)
            { commands[0] = string.Format("{0}{1}right", BaseUrl, ptzPath); commands[1] = string.Format("{0}{1}down", BaseUrl, ptzPath); }
            else if (pan < 0 && tilt > 0)
            { commands[0] = string.Format("{0}{1}left", BaseUrl, ptzPath); commands[1] = string.Format("{0}{1}up", BaseUrl, ptzPath); }
            else if (pan < 0 && tilt < 0)
            { commands[0] = string.Format("{0}{1}left", BaseUrl, ptzPath); commands[1] = string.Format("{0}{1}down", BaseUrl, ptzPath); }
        }
        if (count == 1)
        {
            commands = new string[count];
            if (pan > 0 && tilt == 0)
            { commands[0] = string.Format("{0}{1}right", BaseUrl, ptzPath); }
            else if (pan < 0 && tilt == 0)
            { commands[0] = string.Format("{0}{1}left", BaseUrl, ptzPath); }
            else if (pan == 0 && tilt > 0)
            { commands[0] = string.Format("{0}{1}up", BaseUrl, ptzPath); }
            else if (pan == 0 && tilt < 0)
            { commands[0] = string.Format("{0}{1}down", BaseUrl, ptzPath); }
            else if (pan == 0 && tilt == 0)
            { commands[0] = string.Format("{0}{1}stop", BaseUrl, ptzPath); }
        }
        return commands;
    }
}
