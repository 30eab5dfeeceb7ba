/// <summary>
/// Drives a single relay output by writing a fixed 13-byte command to the data stream the owning
/// channel supplies. Reinitialization must run first, because it fetches the stream that SetOutput
/// writes to.
/// </summary>
internal class DigitalOutputsController : IoDeviceBase {
    private System.IO.Stream stream;
    private readonly System.Func<System.IO.Stream> getDataStream;
    private const byte SwitchOn = 1;
    private const byte SwitchOff = 0;
    private const byte StateIndex = 12;
    private readonly byte[] command = new byte[]{40, 54, 105, 0, 5, 0, 0, 0, 0, 0, 0, 0, 0};
    public DigitalOutputsController(System.Func<System.IO.Stream> getDataStream, Gardalor.RealTimeFrameProviding.ConnectionParameters conParams) : base(conParams) {
        this.getDataStream = getDataStream;
    }
    public override void Reinitialization() {
        stream = getDataStream();
        base.Reinitialization();
    }
    public override void SetOutput(int outputNumber, int state) {
        if (outputNumber != 0) {
            return;
        }
        // Only byte 12, the last byte, changes: state 0 writes 0 and any other state writes 1.
        command[StateIndex] = state == SwitchOff ? SwitchOff : SwitchOn;
        stream.Write(command, 0, command.Length);
    }
}
