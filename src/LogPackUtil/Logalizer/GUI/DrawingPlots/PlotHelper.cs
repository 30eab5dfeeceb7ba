/*
 * Filters plot types to those whose ContainerType attribute names the given container, wrapping
 * each in a PlotInfoVm with false as its first argument. GetAttribute reads that attribute from
 * the enum field by reflection and returns null when it is absent, so the Type access then throws.
 */
using System.Collections.Generic;
using System.Reflection;
using LogPackUtil.Logalizer.Common.Enums;
using LogPackUtil.Logalizer.GUI.InfoObjects;

namespace LogPackUtil.Logalizer.GUI.DrawingPlots
{
	internal static class PlotHelper
	{
		public static List<PlotInfoVm> GetPlotInfos(List<PlotType> plotTypes, LogContainer type)
		{
			List<PlotInfoVm> plotInfos = new List<PlotInfoVm>();

			foreach (var plotType in plotTypes)
			{
				bool isProcessLog = GetAttribute(plotType).Type == type;
				if (isProcessLog)
					plotInfos.Add(new PlotInfoVm(false, plotType));
			}

			return plotInfos;
		}

		public static ContainerType GetAttribute(PlotType plotType)
		{
			var fi = typeof(PlotType).GetField(plotType.ToString());

			return (ContainerType) fi.GetCustomAttribute(typeof (ContainerType), false);
		}
	}
}
