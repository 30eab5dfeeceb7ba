using System;

namespace Gardalor.Analysis.VideoAnalysts
{
    /// <summary>
    /// The classes of objects an analyst detects and tracks (flags: a zone or a channel reacts to several). The
    /// settings and screens of the tracking and the interactive search name the same classes in several ways.
    /// </summary>
    [Flags]
    public enum DetectionClasses
    {
        None = 0,
        Person = 1,
        Car = 2,
        Animal = 4,
        Others = 8,
        Human = Person,
        Humans = Person,
        Vehicle = Car,
        Cars = Car,
        Motor = Car
    }

    /// <summary>The kinds of person and vehicle an alert zone reacts to (flags).</summary>
    [Flags]
    public enum DetectionSubClasses
    {
        None = 0,
        Human = 1,
        TwoWheeledVehicle = 2,
        Car = 4,
        Van = 8,
        Truck = 16,
        Bus = 32,
        Bike = TwoWheeledVehicle
    }
}
