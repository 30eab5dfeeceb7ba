/*
 * Builds an OxyPlot controller in which a left mouse press pans the plot and a right mouse press
 * shows a tracker snapped to the nearest data point.
 */
using OxyPlot;

namespace LogPackUtil.Logalizer.GUI.DrawingPlots
{
    internal class PlotControllerFactory
    {
        public PlotController GetConfiguredPlotController()
        {
            var controller = new PlotController();
            
            controller.BindMouseDown(OxyMouseButton.Left, PlotCommands.PanAt);
            controller.BindMouseDown(OxyMouseButton.Right, PlotCommands.SnapTrack);

            return controller;
        }
    }
}
