/*
 * Gives the base class five audio detectors, one per audio flag, when the provider is constructed.
 */
using System.Collections.Generic;
using Basic.Device.Analysts.AudioDetection;

internal class AudioDetectionProvider : BuiltInAnalystBase
{
    public AudioDetectionProvider()
    {
        AnalystRules = CreateDetectors();
    }

    private static List<AnalystEventDetector> CreateDetectors()
    {
        // Fresh instances per provider keep each detector's on flag separate.
        return new List<AnalystEventDetector>
        {
            new ExplosionDetector(),
            new GlassBreakDetector(),
            new GunshotDetector(),
            new AudioDetector(),
            new ScreamDetector(),
        };
    }
}
