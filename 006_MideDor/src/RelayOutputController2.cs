/// <summary>
/// Класс управления релейными выходами камеры
/// </summary>
public class RelayOutputController2 : DigitalOutputsControllerBase {
    public RelayOutputController2(Gardalor.RealTimeFrameProviding.ConnectionParameters conParams)
        : base(conParams) { }

    public override void Reinitialization() {
        // Impulse mode is reported as unsupported, so outputs are driven only by direct values
        // through SetOutput.
        Capabilities.ImpulseModeSupports = false;
    }
    public override void SetOutput(int b, int c) {
        // b is a zero-based output index that becomes a one-based name in the URL, so b = 0 sets
        // out1 to c; the timeout is 15000 ms.
        var response = HttpDeviceHelper.GetTextWithOptions(Credential, string.Format("http://{0}/portctrl.cgi?action=update&out{1}={2}", Address, (b + 1), c), false, true, null, "\r\n", false, 15000);
        // A failed or empty response is only logged, and the caller gets no exception.
        if(string.IsNullOrEmpty(response) == true) {
            ErrorLogger.LogError("A63B3A64-985E-47B3-B72B-19D674DAF9B6");
        }
    }
}
