using System;
using System.Collections.Generic;

/// <summary>
/// The cross-camera model of the plans: set up from the system's plans, it tells how long a walk from one camera
/// to each other takes, and when someone last seen at some cameras can arrive at the others.
/// </summary>
public interface IAnalysisProvider
{
    void Initialize(List<Gardalor.Config.Plan> planList);

    SortedList<Guid, DateTime> PropagateArrivals(List<Tuple<Guid, DateTime>> times);

    SortedList<Guid, TimeSpan> GetTravelTimes(Guid key, DateTime time);
}
