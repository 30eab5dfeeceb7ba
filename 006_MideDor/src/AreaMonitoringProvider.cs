/*
 * Gives the base class its list of five area monitoring detectors when the provider is
 * constructed.
 */
using System.Collections.Generic;
using Basic.Device.Analysts.AreaMonitoring;

internal class AreaMonitoringProvider : BuiltInAnalystBase
{
    public AreaMonitoringProvider()
    {
        AnalystRules = CreateDetectors();
    }
        
    private static List<AnalystEventDetector> CreateDetectors()
    {
        // Each call creates new detector objects, so their on flags are never shared between
        // providers.
        var detectorsList = new List<AnalystEventDetector>
        {
            new AreaAppearingDetector(),
            new AreaEntranceDetector(),
            new ExitingEventMatcher(),
            new IntrusionEventMatcher(),
            new LoiteringEventMatcher(),
        };
        return detectorsList;
    }
}
