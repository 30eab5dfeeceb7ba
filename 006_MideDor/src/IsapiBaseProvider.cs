/// <summary>
/// Moves the PSIA channel provider to the /ISAPI base path and builds motion-detection URLs under
/// it.
/// </summary>
internal class IsapiBaseProvider : PsiaChannelProvider {
    public override string GetHttpBaseAddress {
        get {
            return "/ISAPI";
        }
    }
    public IsapiBaseProvider(Gardalor.RealTimeFrameProviding.ConnectionParameters conParams, CgiWebClient cgiCommandExecutor = null) : base(conParams, cgiCommandExecutor) {
    }
    /// <summary>
    /// Channel 2 gives "/ISAPI/System/Video/inputs/channels/2/motionDetection".
    /// </summary>
    protected override string GetMotionDetectionUrl(int channel) {
        return string.Format("{0}/System/Video/inputs/channels/{1}/motionDetection", (object)GetHttpBaseAddress, (object)channel);
    }
}
