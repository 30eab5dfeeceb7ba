/*
 * Drives a camera's lens zoom and focus through one CGI command, set_setup.video.af, using
 * absolute positions from 1 to 600. zoomValue and focusValue hold the positions read in
 * Reinitialization or last sent by a step or continuous move, and each such move derives a new
 * absolute position from them with CalculateStep. Continuous moves share one background request:
 * the first call starts it and keeps its handle in requestThread, later calls only swap the
 * command in currentRequest under its lock, and Stop or CleanUp dispose the handle so the next
 * move starts a new request.
 */
using System.Collections.Generic;

public class CgiPtzController6 : PtzControllerBase {

    /// <summary>
    /// Handle of the running background request; null means no continuous move is active.
    /// </summary>
    private System.IDisposable requestThread;
    private PresetRequest currentRequest;
    /// <summary>
    /// Positions start at 1, the wide or near end, until ReadZoomAndFocus replaces them.
    /// </summary>
    private int zoomValue = 1;
    private int focusValue = 1;
    

    public CgiPtzController6(string addr, string logIn, string pass) : base(addr, logIn, pass) {
    }

    public override void Reinitialization() {
        Capabilities.AutoFocusSupports =
        Capabilities.ZoomSupports =
        Capabilities.AbsoluteZoomSupports =
        Capabilities.MaxMinZoomSupports =
        Capabilities.ManualFocusSupports = true;

        Capabilities.ContiniousZoomSupports = true;
        Capabilities.ContiniousFocusSupports = true;

        // Seeds zoomValue and focusValue from the camera so the first move is computed from the
        // real lens position.
        ReadZoomAndFocus();
    }

    public override void CleanUp() {
        if(requestThread != null) {
            requestThread.Dispose();
            requestThread = null;
        }
    }

    private void ReadZoomAndFocus() {
        Dictionary<string, string> zoomAndFocusValues = CameraHttpClient3.GetKeyValues(
    Credentials, string.Format("{0}cgi-bin/action.fcgi?api=get_setup.video.af", BaseUrl));
        // The indexer throws if the reply lacks zoom or focus; an unparsable value leaves the
        // field at 0, since int.TryParse writes 0 on failure.
        int.TryParse(zoomAndFocusValues["zoom"], out zoomValue);
        int.TryParse(zoomAndFocusValues["focus"], out focusValue);
    }

    public override string[] GetPresetsNames() {
        return null;
    }

    //аварийный стоп- он всегда должен закрываься- даже если джоб сдох
    public override void Stop() {
        if(requestThread != null) {
            requestThread.Dispose();
            requestThread = null;
        }
    }

    public override void StepZoomIn(int value) {
        // Maps value onto the span from the current position to 600 and jumps there: from
        // zoomValue 100, value 50 gives (600*99 - 50*500)/99 = 347.
        zoomValue = CalculateStep(value, 600, zoomValue);
        string[] requests = BuildZoomRequests(zoomValue);
        CameraHttpClient3.SendRequest(Credentials, requests[0]);
    }

    public override void StepZoomOut(int value) {
        // Maps value onto 1..zoomValue and subtracts it, never going below 1: from 347, value 50
        // gives a step of (347*99 - 50*346)/99 = 172, so zoomValue becomes 175.
        zoomValue = System.Math.Max(1, zoomValue - CalculateStep(value, zoomValue, 1));
        string[] requests = BuildZoomRequests(zoomValue);
        CameraHttpClient3.SendRequest(Credentials, requests[0]);
    }


    protected override void ZoomInContinuous(int value) {
        int newValue = CalculateStep(value, 600, zoomValue);
        zoomValue = newValue;

        string[] request = BuildZoomRequests(zoomValue);
        // While a request is running, later calls only replace its command under the lock, so the
        // newest position is the one sent.
        if (requestThread == null) {
            currentRequest = new PresetRequest(Credentials, request);
            requestThread = CameraHttpClient3.GetRequestByHTTPWebRequestAsync(currentRequest);
            return;
        }

        lock (currentRequest.CriticalSection) {
            currentRequest.currentCommandStaking = request;
        }
    }

    protected override void ZoomOutContinuous(int value) {
        int newValue = CalculateStep(value, zoomValue, 1);
        zoomValue = System.Math.Max(1, zoomValue - newValue);

        string[] request = BuildZoomRequests(zoomValue);
        if (requestThread == null) {
            currentRequest = new PresetRequest(Credentials, request);
            requestThread = CameraHttpClient3.GetRequestByHTTPWebRequestAsync(currentRequest);
            return;
        }

        lock (currentRequest.CriticalSection) {
            currentRequest.currentCommandStaking = request;
        }
    }

    /// <summary>
    /// zoomValue is not updated here or in ZoomTele and ZoomWide, so later steps still start from
    /// the stored position.
    /// </summary>
    public override void SetZoomFactor(double value) {
        CameraHttpClient3.SendRequest(Credentials, string.Format("{0}cgi-bin/action.fcgi?api=set_setup.video.af&af_cmd=zoom&af_value={1}",
            BaseUrl, value));
    }

    public override void ZoomTele() {
        CameraHttpClient3.SendRequest(Credentials, string.Format("{0}cgi-bin/action.fcgi?api=set_setup.video.af&af_cmd=zoom&af_value=600",
            BaseUrl));
    }

    public override void ZoomWide() {
        CameraHttpClient3.SendRequest(Credentials, string.Format("{0}cgi-bin/action.fcgi?api=set_setup.video.af&af_cmd=zoom&af_value=1",
            BaseUrl));
    }

    public override void SetAutoFocus() {
        CameraHttpClient3.SendRequest(Credentials, string.Format("{0}cgi-bin/action.fcgi?api=set_setup.video.af&af_cmd=oneshot",
            BaseUrl));
    }

    protected override void FocusNearContinuous(int value) {
        int newValue = CalculateStep(value, focusValue, 1);
        // No floor of 1 is applied here: value 100 gives a step equal to focusValue, leaving 0.
        focusValue -= newValue;

        string[] request = BuildFocusRequests(focusValue);
        if (requestThread == null) {
            currentRequest = new PresetRequest(Credentials, request);
            requestThread = CameraHttpClient3.GetRequestByHTTPWebRequestAsync(currentRequest);
            return;
        }

        lock (currentRequest.CriticalSection) {
            currentRequest.currentCommandStaking = request;
        }
    }

    protected override void FocusFarContinuous(int value) {
        int newValue = CalculateStep(value, 600, focusValue);
        focusValue = newValue;

        string[] request = BuildFocusRequests(focusValue);
        if (requestThread == null) {
            currentRequest = new PresetRequest(Credentials, request);
            requestThread = CameraHttpClient3.GetRequestByHTTPWebRequestAsync(currentRequest);
            return;
        }

        lock (currentRequest.CriticalSection) {
            currentRequest.currentCommandStaking = request;
        }

    }

    /// <summary>
    /// Linear map of a 1..100 value onto zoomMinValue..zoomMaxValue with truncating integer
    /// division: value 100 yields zoomMaxValue, value 1 yields zoomMinValue, and values outside
    /// 1..100 land outside that range.
    /// </summary>
    private int CalculateStep(int fromNewZoom,int zoomMaxValue, int zoomMinValue) {
        int stepSize = ((zoomMaxValue * 99) - (100 - fromNewZoom) * ((zoomMaxValue) - (zoomMinValue))) / 99;

        return stepSize;
    }

    private string[] BuildZoomRequests(int newZoomValue)
    {
        string[] results;

        results = new string[] {
     string.Format("{0}cgi-bin/action.fcgi?api=set_setup.video.af&af_cmd=zoom&af_value={1}",
            BaseUrl, newZoomValue)
                };
        return results;
    }
    private string[] BuildFocusRequests(int newZoomValue)
    {
        string[] results;

        results = new string[] {
    string.Format("{0}cgi-bin/action.fcgi?api=set_setup.video.af&af_cmd=focus&af_value={1}",
           BaseUrl, newZoomValue)
               };
        return results;
    }


}
