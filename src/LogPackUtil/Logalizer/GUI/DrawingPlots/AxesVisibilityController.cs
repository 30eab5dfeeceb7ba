/*
 * Handles a mouse press on the plot: on a right press only, it hides every axis in the plot model
 * and then makes visible the two axes given at construction, so just that pair stays shown.
 */
using OxyPlot;
using OxyPlot.Axes;

namespace LogPackUtil.Logalizer.GUI.DrawingPlots
{
    class AxesVisibilityController
    {
        private readonly PlotModel _plotModel;
        private readonly Axis _yAxis;
        private readonly Axis _xAxis;

        public AxesVisibilityController(PlotModel plotModel, Axis yAxis, Axis xAxis)
        {
            _plotModel = plotModel;

            _yAxis = yAxis;
            _xAxis = xAxis;
        }

        public void Show(object sender, OxyMouseDownEventArgs args)
        {
            if (args.ChangedButton != OxyMouseButton.Right)
            {
                return;
            }

            foreach (var axis in _plotModel.Axes)
            {
                axis.IsAxisVisible = false;
            }

            _yAxis.IsAxisVisible = true;
            _xAxis.IsAxisVisible = true;

            // Passing true asks OxyPlot to update the data as well before it redraws.
            _plotModel.InvalidatePlot(true);
        }
    }
}
