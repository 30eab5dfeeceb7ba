/*
 * Drives a camera's zoom and focus by sending HTTP CGI requests that set an absolute lens value.
 * The controller keeps its own zoom and focus positions, seeded from the camera in
 * ApplyCapabilities, and every relative step is turned into a new absolute target from those
 * cached values through ScaleStep. StepZoomIn and StepZoomOut send their one request at once. The
 * continuous methods (SetZoomPosition, ZoomOutBy, FocusNear, SetFocusPosition) start a background
 * request thread on first use and afterwards only swap the URLs in the queue it shares. Stop or
 * CleanUp ends that thread and clears it, so the next continuous command starts a fresh one.
 */
using Basic.Device;
using Basic.Device.CameraService;
using System.Collections.Generic;
using System.Globalization;

public class CameraPtzController : PtzControllerBase
{
    /// <summary>
    /// Null whenever no continuous command is running; the continuous methods test this to choose
    /// between starting a thread and retargeting the running one.
    /// </summary>
    private ThreadHelper commandThread;
    /// <summary>
    /// Shared with the background thread; its Urls are replaced only while SyncRoot is held, so the
    /// thread never reads a half-assigned list.
    /// </summary>
    private PtzCommandQueue commandQueue;
    /// <summary>
    /// Cached lens positions start at 1 until ReadLensPositions overwrites them; relative steps are
    /// computed from these values, not re-read from the camera.
    /// </summary>
    private int zoomPosition = 1;
    private int focusPosition = 1;

    public CameraPtzController(string address, string login, string password)
      : base(address, login, password)
    {
    }

    public override void ApplyCapabilities()
    {
        this.capabilities.AutoFocusSupports = this.capabilities.ZoomSupports = this.capabilities.AbsoluteZoomSupports = this.capabilities.MaxMinZoomSupports = this.capabilities.ManualFocusSupports = true;
        this.capabilities.ContiniousZoomSupports = true;
        this.capabilities.ContiniousFocusSupports = true;
        // Seeds the cached positions so the first relative step starts from the lens's real
        // position rather than 1.
        this.ReadLensPositions();
    }

    /// <summary>
    /// Stops and discards the thread, exactly as Stop does, so a later continuous command starts a
    /// new one.
    /// </summary>
    public override void CleanUp()
    {
        if (this.commandThread == null)
            return;
        this.commandThread.Stop();
        this.commandThread = null;
    }

    private void ReadLensPositions()
    {
        Dictionary<string, string> response = CameraHttpClient3.RequestDictionary(this.GetCredentials(), string.Format(
            "{0}cgi-bin/action.fcgi?api=get_setup.video.af", (object)this.GetBaseUrl()));
        // The dictionary indexer throws if the key is absent; TryParse writes 0 into the field
        // when the value is not an integer.
        int.TryParse(response["zoom"], out this.zoomPosition);
        int.TryParse(response["focus"], out this.focusPosition);
    }

    public override string[] GetPresetsNames()
    {
        return null;
    }

    public override void Stop()
    {
        if (this.commandThread == null)
            return;
        this.commandThread.Stop();
        this.commandThread = null;
    }

    public override void StepZoomIn(int zoomStep)
    {
        // Maps the step percentage onto the range from the current position up to 600, e.g.
        // position 100, step 50: (99*600 - 50*500)/99 = 347.
        this.zoomPosition = this.ScaleStep(zoomStep, 600, this.zoomPosition);
        string[] urls = this.BuildZoomUrls(this.zoomPosition);
        CameraHttpClient3.SendRequest(this.GetCredentials(), urls[0]);
    }

    public override void StepZoomOut(int zoomStep)
    {
        // ScaleStep(step, position, 1) yields a decrement between 1 (step 1) and the whole
        // position (step 100); e.g. position 300, step 100 gives 0, which Max raises to 1.
        this.zoomPosition = System.Math.Max(1, this.zoomPosition - this.ScaleStep(zoomStep, this.zoomPosition, 1));
        string[] urls = this.BuildZoomUrls(this.zoomPosition);
        CameraHttpClient3.SendRequest(this.GetCredentials(), urls[0]);
    }

    protected override void SetZoomPosition(int zoomStep)
    {
        int num = this.ScaleStep(zoomStep, 600, this.zoomPosition);
        this.zoomPosition = num;
        string[] strArray = this.BuildZoomUrls(this.zoomPosition);
        // The first continuous command starts one thread with this URL; later calls only swap the
        // URL under the lock, so that single thread keeps serving the newest target.
        if (this.commandThread == null)
        {
            this.commandQueue = new PtzCommandQueue(this.GetCredentials(), strArray);
            this.commandThread = CameraHttpClient3.StartRequestThread(commandQueue);
        }
        else
        {
            lock (this.commandQueue.SyncRoot)
                this.commandQueue.Urls = strArray;
        }
    }

    protected override void ZoomOutBy(int zoomStep)
    {
        int num = this.ScaleStep(zoomStep, this.zoomPosition, 1);
        this.zoomPosition = System.Math.Max(1, this.zoomPosition - num);
        string[] strArray = this.BuildZoomUrls(this.zoomPosition);
        if (this.commandThread == null)
        {
            this.commandQueue = new PtzCommandQueue(this.GetCredentials(), strArray);
            this.commandThread = CameraHttpClient3.StartRequestThread(commandQueue);
        }
        else
        {
            lock (this.commandQueue.SyncRoot)
                this.commandQueue.Urls = strArray;
        }
    }

    public override void SetZoomFactor(double zoomFactor)
    {
        // InvariantCulture keeps '.' as the decimal separator on any machine locale; the cached
        // position is truncated, so 2.7 is stored as 2.
        CameraHttpClient3.SendRequest(this.GetCredentials(), string.Format(CultureInfo.InvariantCulture,
            "{0}cgi-bin/action.fcgi?api=set_setup.video.af&af_cmd=zoom&af_value={1}", (object)this.GetBaseUrl(), (object)zoomFactor));
        this.zoomPosition = (int)zoomFactor;
    }

    public override void ZoomTele()
    {
        // 600 and 1 are the same upper and lower zoom bounds the step methods scale between.
        CameraHttpClient3.SendRequest(this.GetCredentials(), string.Format(
            "{0}cgi-bin/action.fcgi?api=set_setup.video.af&af_cmd=zoom&af_value=600", (object)this.GetBaseUrl()));
    }

    public override void ZoomWide()
    {
        CameraHttpClient3.SendRequest(this.GetCredentials(), string.Format(
          "{0}cgi-bin/action.fcgi?api=set_setup.video.af&af_cmd=zoom&af_value=1", (object)this.GetBaseUrl()));
    }

    public override void SetAutoFocus()
    {
        CameraHttpClient3.SendRequest(this.GetCredentials(), string.Format(
          "{0}cgi-bin/action.fcgi?api=set_setup.video.af&af_cmd=oneshot", (object)this.GetBaseUrl()));
    }

    protected override void FocusNear(int focusStep)
    {
        int num = this.ScaleStep(focusStep, this.focusPosition, 1);
        // Not clamped here: focus 200 with step 100 subtracts 200, giving 0.
        this.focusPosition -= num;
        string[] strArray = this.BuildFocusUrls(this.focusPosition);
        if (this.commandThread == null)
        {
            this.commandQueue = new PtzCommandQueue(this.GetCredentials(), strArray);
            this.commandThread = CameraHttpClient3.StartRequestThread(commandQueue);
        }
        else
        {
            lock (this.commandQueue.SyncRoot)
                this.commandQueue.Urls = strArray;
        }
    }

    protected override void SetFocusPosition(int focusStep)
    {
        int num = this.ScaleStep(focusStep, 600, this.focusPosition);
        this.focusPosition = num;
        string[] strArray = this.BuildFocusUrls(this.focusPosition);
        if (this.commandThread == null)
        {
            this.commandQueue = new PtzCommandQueue(this.GetCredentials(), strArray);
            this.commandThread = CameraHttpClient3.StartRequestThread(commandQueue);
        }
        else
        {
            lock (this.commandQueue.SyncRoot)
                this.commandQueue.Urls = strArray;
        }
    }

    /// <summary>
    /// Linear map of a 1 to 100 percentage onto lower..upper: percent 100 gives 99u/99 = upper,
    /// percent 1 gives (99u - 99(u-l))/99 = l; the cast truncates toward zero.
    /// </summary>
    private int ScaleStep(int percent, int upper, int lower)
    {
        return (int)((double)(99 * upper - (100 - percent) * (upper - lower)) / 99.0);
    }

    /// <summary>
    /// Returned as a one-element array because the command queue takes a list of URLs.
    /// </summary>
    private string[] BuildZoomUrls(int position)
    {
        return new string[1]
      {
        string.Format("{0}cgi-bin/action.fcgi?api=set_setup.video.af&af_cmd=zoom&af_value={1}", (object) this.GetBaseUrl(), (object) position)
      };
    }

    private string[] BuildFocusUrls(int position)
    {
        return new string[1]
      {
        string.Format("{0}cgi-bin/action.fcgi?api=set_setup.video.af&af_cmd=focus&af_value={1}", (object) this.GetBaseUrl(), (object) position)
      };
    }
}
