using System;
using Gardalor.RealTimeFrameProviding;

/// <summary>
/// Методы расширения для SubStreamParameters
/// </summary>
internal static class SubStreamParametersExtensions
{
	/// <summary>
	/// Возвращает признак активности сбора статистики
	/// </summary>
	/// <param name="subStreamParameters"></param>
	public static bool IsGatherStatisticsEnabled(this SubStreamParameters subStreamParameters)
	{
	  // This is a case-insensitive substring match, so any parameter string containing "-stats"
	  // anywhere enables statistics, including a longer flag that starts with it.
	  return ((subStreamParameters.AdditionalParams != null) 
              && (subStreamParameters.AdditionalParams.IndexOf("-stats", StringComparison.InvariantCultureIgnoreCase) != -1));
	}
} //EndClass
