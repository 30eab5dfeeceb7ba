/*
 * Exposes one panel item's height and applies the visualizer parameters.
 */
namespace FaceRecognition.Client.Visualizing
{
    internal interface IFaceViewerPanelSizeGetter
    {
        double OneItemHeight { get; }
        void ApplyVisualizerParams();
    }
}
