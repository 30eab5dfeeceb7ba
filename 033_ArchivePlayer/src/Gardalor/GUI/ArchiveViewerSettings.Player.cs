using Gardalor.GUI.LocalViews;

namespace Gardalor.GUI
{
    /// <summary>The switches 033's archive player sets on its viewer.</summary>
    public partial class ArchiveViewerSettings
    {
        public ChannelDisplayModes DisplayMode { get; set; }

        public bool NeedShowTimeline { get; set; }

        public bool IsSaveBtnVisible { get; set; }

        public bool IsPrintBtnVisible { get; set; }

        public bool UseContextMenu { get; set; }
    }
}

namespace Gardalor.GUI.LocalViews
{
    /// <summary>How a viewer shows its channels (the player: one channel, played on its own).</summary>
    public enum ChannelDisplayModes
    {
        OneIndependent,
    }
}
