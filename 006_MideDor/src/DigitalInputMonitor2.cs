/*
 * Watches a camera's digital inputs by polling an input CGI page about once a second. It raises
 * OnInputSignalLevelChanged for each input whose value differs from the last one seen. OpenStream
 * builds the URL and loads a baseline, and monitoring runs only if that baseline is non-empty.
 * ClearSources stops the loop and empties both dictionaries.
 */
using System.Collections.Generic;
using System.Threading;
using Gardalor.RealTimeFrameProviding;
using Basic.Utils.Network;

public class DigitalInputMonitor2 : CameraStreamBase
{
    protected Dictionary<string, string> lastInputStates;

    protected Dictionary<string, string> currentInputStates;

    protected bool isMonitoring;

    public DigitalInputMonitor2(ConnectionParameters conParams, SubStreamParameters subParams) : base(conParams, subParams)
    {
        this.lastInputStates = new Dictionary<string, string>();
        this.currentInputStates = new Dictionary<string, string>();
    }

    protected override bool OpenStream(CancellationToken token)
    {
        ipAddress = NetworkAddressHelper.GetAddressPart(conParams.Address, AddressPart.Host, conParams.Address);
        // When the address has no port, the default "80" is used.
        port = int.Parse(NetworkAddressHelper.GetAddressPart(conParams.Address, AddressPart.Port, "80"));
        auxiliaryText = "/cgi-bin/io/input.cgi?check=1";
        
        auxiliaryLabel = string.Format("http://{0}:{1}{2}", ipAddress, port, auxiliaryText);
        
        // The result of RefreshInputStates goes through ToString and back, so "True" starts
        // monitoring and "False" makes the open fail.
        isMonitoring = bool.Parse(GetHealthStatus());
        
        return isMonitoring;
    }

    protected override void ClearSources()
    {
        isMonitoring = false;
        
        lastInputStates.Clear();
        currentInputStates.Clear();
    }

    protected override void PlaybackLoop(CancellationToken token)
    {
        int num = 1;
        bool variable_changed = false;
            
        while (isMonitoring && !token.IsCancellationRequested)
        {
            // A key that was missing from the baseline counts as changed.
            currentInputStates = CameraHttpClient3.GetKeyValuesInto(credentials, auxiliaryLabel, currentInputStates);
            
            foreach (string key in currentInputStates.Keys)
            {
                if (!lastInputStates.ContainsKey(key) || currentInputStates[key] != lastInputStates[key])
                {                            
                    lastInputStates[key] = currentInputStates[key];
                    // The input index comes only from the key's last character, and the value must
                    // parse as an integer or int.Parse throws.
                    OnInputSignalLevelChanged(ToInputIndex(key.Substring(key.Length-1,1)), int.Parse(lastInputStates[key]));
                    variable_changed = variable_changed == true ? false : true;
                }
            }
            
            if (variable_changed)
                num = 0;
            else
                num = 1;
            
            // Emptied so the next poll fills a dictionary that holds none of this pass's keys.
            currentInputStates.Clear();
            
            ThreadHelper.SleepSafely(1000);
        }
    }
    
    private bool RefreshInputStates()
    {
        // Replaces the baseline dictionary with the fresh result instead of merging into it.
        lastInputStates = CameraHttpClient3.GetKeyValues(credentials, auxiliaryLabel);
        
        if (lastInputStates.Count > 0)
        return true;
        
        return false;
    }
    
    protected string GetHealthStatus()
    {
        return RefreshInputStates().ToString();
    }

    protected string GetStatus()
    {
        return RefreshInputStates().ToString();
    }
    
    private int ToInputIndex(string text)
    {
        // A failed TryParse sets num to 0, so a non-digit gives -1, while "3" gives 2.
        int num = 1;
        int.TryParse(text, out num);
        return num = num - 1;
    }
}
