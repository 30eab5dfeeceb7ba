namespace Gardalor.GUI
{
    /// <summary>A grid cell's live video viewer as a plug-in's panel sees it when it shows it again.</summary>
    public interface IPluginRtViewer
    {
        /// <summary>Shows (true) or hides the marks of the selected elements over the video.</summary>
        void ShowSelectedElements(bool show);
    }
}
