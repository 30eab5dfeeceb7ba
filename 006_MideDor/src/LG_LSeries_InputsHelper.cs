using System;

/// <summary>
/// The LG L-series camera's alarm input: VH_RealTimeFrameProviding_dH265 hands it the alarm-in byte of each metadata
/// chunk (byte 33); a byte other than zero is the input (number 0) closed, and each change of level is reported.
/// </summary>
public class LG_LSeries_InputsHelper
{
    private readonly Action<int, int> _inputLevelChanged;
    private int? _lastLevel;

    public LG_LSeries_InputsHelper(Action<int, int> inputLevelChanged)
    {
        _inputLevelChanged = inputLevelChanged;
    }

    public void ProcessAlarmInData(byte alarmInData)
    {
        int level = alarmInData != 0 ? 1 : 0;
        if (_lastLevel == level)
            return;
        _lastLevel = level;
        _inputLevelChanged(0, level);
    }

    public void FreeResources()
    {
        _lastLevel = null;
    }
}
