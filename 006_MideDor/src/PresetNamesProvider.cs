/*
 * Ignores the device and reports twenty fixed preset names, "0" through "19", formatted with the
 * invariant culture so they never depend on locale.
 */
using System.Globalization;
using Gardalor.RealTimeFrameProviding;

internal class PresetNamesProvider : JsonPtzController
{
    public PresetNamesProvider(ConnectionParameters conParams) : base(conParams)
    {
    }

    public override string[] GetPresetsNames()
    {
        PresetNames = new string[20];
        for (int i = 0; i < 20; i++)
            PresetNames[i] = i.ToString(CultureInfo.InvariantCulture);
        return PresetNames;
    }
}
