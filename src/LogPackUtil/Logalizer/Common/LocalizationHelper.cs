/*
 * Static lookup from plot type to localized display text, filled once in the static constructor.
 * GetDescription returns the text or throws GardalorException with a localized message, so a
 * PlotType member needs an entry here before it is passed in.
 */
using System.Collections.Generic;
using Gardalor;
using LogPackUtil.Logalizer.Common.Enums;
using Strings = Localization.Strings;

namespace LogPackUtil.Logalizer.Common
{
	internal static class LocalizationHelper
	{
		/// <summary>
		/// The texts are copied when the type first initializes, so the culture in effect at that
		/// moment fixes them for the process. Dictionary.Add throws on a duplicate key, which would
		/// fail the static constructor and make every later use of the class throw
		/// TypeInitializationException.
		/// </summary>
		static LocalizationHelper()
		{
			Descriptions = new Dictionary<PlotType, string>();
			Descriptions.Add(PlotType.TotalProcUsed, Strings.LogPackUtil.PlotTypes.TotalProcUsed);
			Descriptions.Add(PlotType.PrivateProcUsed, Strings.LogPackUtil.PlotTypes.PrivateProcUsed);
			Descriptions.Add(PlotType.PrivateMemoryUsed, Strings.LogPackUtil.PlotTypes.PrivateMemoryUsed);
			Descriptions.Add(PlotType.GcMemoryUsed, Strings.LogPackUtil.PlotTypes.GcMemoryUsed);
			Descriptions.Add(PlotType.ThreadsCount, Strings.LogPackUtil.PlotTypes.ThreadsCount);
			Descriptions.Add(PlotType.AnalyzedBinary, Strings.LogPackUtil.PlotTypes.AnalyzedBinary);
			Descriptions.Add(PlotType.EnqueuedBinary, Strings.LogPackUtil.PlotTypes.EnqueuedBinary);
			Descriptions.Add(PlotType.ShrinkedBinary, Strings.LogPackUtil.PlotTypes.ShrinkedBinary);
			Descriptions.Add(PlotType.WrittenBinary, Strings.LogPackUtil.PlotTypes.WrittenBinary);
			Descriptions.Add(PlotType.MainReceiveFr, Strings.LogPackUtil.PlotTypes.MainReceiveFr);
			Descriptions.Add(PlotType.MainNoFr, Strings.LogPackUtil.PlotTypes.MainNoFr);
			Descriptions.Add(PlotType.AltReceiveFr, Strings.LogPackUtil.PlotTypes.AltReceiveFr);
			Descriptions.Add(PlotType.AltNoFr, Strings.LogPackUtil.PlotTypes.AltNoFr);
			Descriptions.Add(PlotType.SecondAltReceiveFr, Strings.LogPackUtil.PlotTypes.SecondAltReceiveFr);
			Descriptions.Add(PlotType.SecondAltNoFr, Strings.LogPackUtil.PlotTypes.SecondAltNoFr);
			Descriptions.Add(PlotType.ThirdAltReceiveFr, Strings.LogPackUtil.PlotTypes.ThirdAltReceiveFr);
			Descriptions.Add(PlotType.ThirdAltNoFr, Strings.LogPackUtil.PlotTypes.ThirdAltNoFr);
			Descriptions.Add(PlotType.Saved, Strings.LogPackUtil.PlotTypes.Saved);
			Descriptions.Add(PlotType.MotionDetector, Strings.LogPackUtil.PlotTypes.MotionDetector);
		}

		private static Dictionary<PlotType, string> Descriptions { get; }

		public static string GetDescription(PlotType plotType)
		{
			string result;
			if (Descriptions.TryGetValue(plotType, out result))
				return result;
			// Reached for any plot type not added above, including a value cast from an integer
			// that names no member.
			throw new GardalorException(Strings.LogPackUtil.Exceptions.UnknownPlotType);
		}
	}
}
