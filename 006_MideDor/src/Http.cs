/*
 * Drives a device's digital outputs and polls its digital inputs over its CGI endpoints.
 * DigitalOutputController2 turns each output request into a setdo.cgi GET carrying "H" or "L".
 * DigitalInputMonitor takes a baseline read of getdi.cgi in OpenStream. Then, once a second, it
 * rereads the inputs and raises an input-level event for every key whose value differs from the
 * last one seen. previousStates holds the last known level per key, while currentStates is
 * refilled and cleared on each pass.
 */
using System.Collections.Generic;
using System.Threading;
using Gardalor.RealTimeFrameProviding;
using Basic.Utils.Network;

public class DigitalOutputController2 : DigitalOutputsControllerBase
{
    public DigitalOutputController2(ConnectionParameters conParams)
        : base(conParams)
    {
    }

    public override void Reinitialization()
    {
        // Each reinitialization first drives output 1 low, then reports impulse mode as
        // unsupported.
        HttpDeviceHelper.GetTextWithOptions(Credential, string.Format("http://{0}{1}", Address, "/cgi-bin/setdo.cgi?do1=L"));

        Capabilities.ImpulseModeSupports = false;
    }

    public override void SetOutput(int wiperNum, int value)
    {
        // For example, SetOutput(2, 1) requests /cgi-bin/setdo.cgi?do2=H, and any value other than
        // 1 sends L.
        HttpDeviceHelper.GetTextWithOptions(
                Credential,
                string.Format("http://{0}{1}", Address, string.Format("/cgi-bin/setdo.cgi?do{0}={1}", wiperNum, IntToString(value))));
    }

    private string IntToString(int value)
    {
        return value == 1 ? "H" : "L";
    }
}

public class DigitalInputMonitor : CameraStreamBase
{
    protected Dictionary<string, string> previousStates;
    protected Dictionary<string, string> currentStates;
    protected bool isRunning;

    public DigitalInputMonitor(ConnectionParameters conParams, SubStreamParameters subParams)
        :base(conParams, subParams)
    {
        previousStates = new Dictionary<string, string>();
        currentStates = new Dictionary<string, string>();
    }

    protected override bool OpenStream(CancellationToken token)
    {
        ipAddress = NetworkAddressHelper.GetAddressPart(conParams.Address, AddressPart.Host, conParams.Address);
        port = int.Parse(NetworkAddressHelper.GetAddressPart(conParams.Address, AddressPart.Port, "80"));

        auxiliaryText = "/cgi-bin/getdi.cgi";

        auxiliaryLabel = string.Format("http://{0}:{1}{2}", ipAddress, port, auxiliaryText);

        // The baseline read fills previousStates, and bool.Parse turns its "True"/"False" text
        // back into a bool, so the stream counts as open only if that read returned at least one
        // key.
        return isRunning = bool.Parse(GetHealthText());
    }

    protected override void ClearSources()
    {
        isRunning = false;

        previousStates.Clear();
        currentStates.Clear();
    }

    protected override void PlaybackLoop(CancellationToken token)
    {
        while (isRunning && !token.IsCancellationRequested)
        {
            currentStates = CameraHttpClient3.GetKeyValuesInto(credentials, auxiliaryLabel, currentStates);

            foreach (var key in currentStates.Keys)
            {
                // An input that was missing from the baseline read counts as changed.
                string previousValue;
                if (!previousStates.TryGetValue(key, out previousValue) || previousValue != currentStates[key])
                {
                    previousStates[key] = currentStates[key];

                    // The input index is the key's last character minus one, so a key ending in
                    // "2" reports input 1. The level is sent as 1 for "H" and 0 for anything else.
                    base.OnInputSignalLevelChanged(Key(key.Substring(key.Length-1,1)), IntToString(previousStates[key]));
                }
            }

            // Cleared so the next pass starts from an empty dictionary, while previousStates keeps
            // the last levels for comparison.
            currentStates.Clear();

            ThreadHelper.SleepSafely(1000);
        }
    }

    private bool SynchronousGetDigitalInput()
    {
        previousStates = CameraHttpClient3.GetKeyValues(credentials, auxiliaryLabel);

        if (previousStates.Count <= 0) {
            return false;
        }
        return true;
    }

    protected string GetHealthText()
    {
        return SynchronousGetDigitalInput().ToString();
    }

    protected string GetStatusText()
    {
        return SynchronousGetDigitalInput().ToString();
    }

    private int IntToString(string value)
    {
        return value == "H" ? 1 : 0;
    }

    private int Key(string value)
    {
        int a = 1;
        // If the character is not a digit, TryParse sets a to 0, so the result is -1.
        int.TryParse(value, out a);

        return a = a - 1;
    }

}
