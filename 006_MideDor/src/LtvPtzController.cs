    /// <summary>
    /// PTZ controller whose autofocus is a one-shot focus command posted to the camera's action
    /// CGI.
    /// </summary>
    internal class LtvPtzController : PtzControllerBase
    {
        public LtvPtzController(Gardalor.RealTimeFrameProviding.ConnectionParameters conParams)
            : base(conParams)
        {
        }
        public override string[] GetPresetsNames()
        {
            return null;
        }
        public override void EnableAutoFocusSupport()
        {
            // Only sets the capability flag; it sends nothing to the camera.
            Capabilities.AutoFocusSupports = true;
        }
        public override void SetAutoFocus()
        {
            CameraHttpClient2.ExecutePostRequest(commandExecutor, ConParams, "/cgi-bin/action.fcgi", "action=set_setup&menu=video.af&af_cmd=oneshot");
        }
        /// <summary>
        /// One executor is shared by all instances.
        /// </summary>
        private static readonly CgiCommandExecutor2 commandExecutor = new CgiCommandExecutor2();
    }
