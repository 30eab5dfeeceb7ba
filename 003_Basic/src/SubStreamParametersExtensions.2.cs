/*
 * Tells whether a substream's additional parameters ask for statistics gathering.
 */
using Gardalor.RealTimeFrameProviding;
using Basic.Data;
using System;

internal static class SubStreamParametersExtensions
{
    /// <summary>
    /// Нужно ли собирать статистику по потоку
    /// </summary>
    public static bool IsGatherStatisticsEnabled(this SubStreamParameters subStreamParameters)
    {
        // Matches "-stats" anywhere, ignoring case; null parameters mean disabled.
        return subStreamParameters.AdditionalParams != null && subStreamParameters.AdditionalParams.IndexOf("-stats", StringComparison.InvariantCultureIgnoreCase) != -1;
    }
}
