using System;
using System.Collections.Generic;
using Gardalor.Config;

/// <summary>
/// The walking times between cameras that a cross-camera search reckons with (PlanRouteGraph): set up from the
/// plans, then when an object seen on some cameras can reach the others and how long each camera is from one.
/// </summary>
public interface ISearchSession
{
    void Initialize(List<Plan> planList);

    SortedList<Guid, DateTime> BuildArrivalTimes(List<Tuple<Guid, DateTime>> eventList);

    SortedList<Guid, TimeSpan> EstimateDurations(Guid firstChannel, DateTime date);
}
