/*
 * Declares a contract that turns one motion sample into activity values of type double.
 */
using HeatMaps.Logic;

public interface IActivityAnalyzer
{
    MotionActivity<double> Analyze(MotionSample pDataSource);
}
