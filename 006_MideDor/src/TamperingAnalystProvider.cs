/*
 * Gives the base class three tampering detectors (general tampering, defocus and shock) when the
 * provider is constructed.
 */
using System.Collections.Generic;
using Basic.Device.Analysts.Tampering;

internal sealed class TamperingAnalystProvider : BuiltInAnalystBase
{
    public TamperingAnalystProvider()
    {
        AnalystRules = CreateDetectors();
    }

    private static List<AnalystEventDetector> CreateDetectors()
    {
        // Each provider gets its own detector instances and so its own on flags.
        return new List<AnalystEventDetector>
        {
            new TamperingDetector(),
            new DefocusDetector(),
            new ShockDetector()
        };
    }
}
