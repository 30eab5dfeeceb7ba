/*
 * Contract that returns double-valued motion activity matching the given heat-map search criteria.
 */
using HeatMaps.Logic;

public interface IMotionActivitySource
{
    MotionActivity< double > GetMotionActivity( HeatMapSearchCriteria criteria );
}
