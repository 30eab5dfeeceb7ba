/*
 * Sets up an analyst processor whose rules are eight detectors, one each for bicycle, bus, car,
 * face, motorcycle, person, license plate and truck lines.
 */
using System.Collections.Generic;

class ObjectDetectionAlarmProcessor : BuiltInAnalystBase
{
    public ObjectDetectionAlarmProcessor()
    {
        // The rules are assigned once, in the constructor, so each processor instance gets its own
        // new list of new detector objects.
        AnalystRules = InitializeProcessorDict();
    }
    private static List<AnalystEventDetector> InitializeProcessorDict()
    {
        return new List<AnalystEventDetector>()
                   {
                       new BicycleDetectionMatcher(),
                       new BusDetectionMatcher(),
                       new CarDetectionMatcher(),
                       new FaceDetectionMatcher(),
                       new MotorcycleDetectionMatcher(),
                       new PersonDetectionMatcher(),
                       new LicensePlateDetectionMatcher(),
                       new TruckDetectionMatcher(),
                   };
    }

}
