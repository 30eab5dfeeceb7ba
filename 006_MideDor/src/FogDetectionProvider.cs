/*
 * Gives the base class a single fog detector as its rule list when the provider is constructed.
 */
using System.Collections.Generic;
using Basic.Device.Analysts.SmokeAndFogDetection;

internal class FogDetectionProvider : BuiltInAnalystBase
{
    public FogDetectionProvider()
    {
        AnalystRules = CreateDetectors();
    }

    private static List<AnalystEventDetector> CreateDetectors()
    {
        return new List<AnalystEventDetector>
        {
            new FogDetector()
        };
    }
}
