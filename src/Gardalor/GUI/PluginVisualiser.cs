using System;
using System.Collections.Generic;
using System.Windows.Controls;
using System.Windows.Media;
using Gardalor.RealTimeFrameProviding;

namespace Gardalor.GUI
{
    /// <summary>
    /// A client's real-time visualizer (IPluginHost.RegisterRTVisualizer): drawn over a channel's live video on the
    /// drawing panel it is given, from the events of the analysts it was registered for.
    /// </summary>
    public abstract class PluginVisualiser
    {
        protected PluginVisualiser(Guid id)
        {
            Id = id;
        }

        public Guid Id { get; private set; }

        /// <summary>The analyst the visualizer was registered for (its id, as 091's and 111's visualizers name it).</summary>
        protected Guid AnalystPluginId => Id;

        /// <summary>The same id under the name 091's plate visualizer gives it.</summary>
        protected Guid PluginId => Id;

        /// <summary>What the visualizer draws.</summary>
        public virtual DrawingVisual RenderVisual => NullableDrawingVisual;

        /// <summary>What the visualizer draws, null while it has nothing (091's visualizers give it by this name).</summary>
        public virtual DrawingVisual NullableDrawingVisual => null;

        /// <summary>The panel it draws on.</summary>
        protected IDrawingPanel DrawPanel { get; private set; }

        protected IPluginClientToolSet PluginClientToolset { get; private set; }

        private IPluginVisualizerSet _visualizerSet;

        /// <summary>The canvas over the video that holds the visualizer's controls (no field of a WPF type: the class
        /// loads under Mono, where the server's plug-in host registers visualizers).</summary>
        protected Canvas ControlsContrainer
        {
            get { return _visualizerSet.ControlsContrainer; }
        }

        /// <summary>The visualizer is shown over archive video, not live video.</summary>
        protected bool ArchiveMode { get; private set; }

        /// <summary>The visualizer's items of the viewer's menu (RegisterPluginMenuAction).</summary>
        public IList<MenuAction> MenuActions { get; } = new List<MenuAction>();

        /// <summary>What the viewer passes its frames through before showing them; null: shown as they come.</summary>
        public virtual IVideoTransformer VideoTransformer
        {
            get { return null; }
        }

        public virtual void Initialize(Guid channelId, IPluginClientToolSet toolSet, IPluginVisualizerSet visualizerSet)
        {
            PluginClientToolset = toolSet;
            DrawPanel = visualizerSet.DrawingPanel;
            _visualizerSet = visualizerSet;
            ArchiveMode = visualizerSet.ArchiveMode;
        }

        protected void RegisterPluginMenuAction(MenuAction menuAction)
        {
            MenuActions.Add(menuAction);
        }

        /// <summary>The viewer showing the visualizer became the active one: the visualizer's viewing options go back to
        /// their defaults (ApplyDefaults: the same work other versions of 019's, 011/112's, 053/009's and 096/114's
        /// visualizers do in OnActivated).</summary>
        public virtual void OnActivated()
        {
            ApplyDefaults();
        }

        /// <summary>Puts the visualizer's viewing options back to their defaults (OnActivated).</summary>
        protected virtual void ApplyDefaults()
        {
        }

        /// <summary>The viewer closes: the visualizer lets go of what it holds.</summary>
        public virtual void Release()
        {
            MenuActions.Clear();
        }

        /// <summary>An event of the channel.</summary>
        public virtual void ProcessEvent(Guid channelId, RawEvent rawEvent, bool isAlarm)
        {
        }

        /// <summary>Removes what the visualizer has drawn.</summary>
        public virtual void Clear()
        {
        }

        /// <summary>Drawing paused while the channel's zones are edited, resumed after (028's shelf visualiser).</summary>
        public virtual void SetDrawingSuspended(bool isEditing)
        {
        }

        /// <summary>The visualizer's contours asked to be shown (028's shelf visualiser).</summary>
        protected virtual void OnShowContoursRequested()
        {
        }
    }

    /// <summary>What the client gives a visualizer to draw with.</summary>
    public interface IPluginVisualizerSet
    {
        IDrawingPanel DrawingPanel { get; }

        /// <summary>The canvas over the video for the visualizer's controls.</summary>
        Canvas ControlsContrainer { get; }

        /// <summary>The visualizer's parameters the viewer keeps (ParamsRef: the visualizer's own object).</summary>
        PluginVisualizerParams VisualizeParams { get; }

        /// <summary>The keys pressed while the viewer has the focus.</summary>
        IKeyboardListener KeyboardListener { get; }

        bool ArchiveMode { get; }
    }

    /// <summary>A visualizer's parameters kept by its viewer between shows.</summary>
    [Serializable]
    public class PluginVisualizerParams
    {
        public object ParamsRef { get; set; }
    }

    /// <summary>The viewer's key events (KeyEventArgs), handed to whoever is attached.</summary>
    public interface IKeyboardListener
    {
        EventHandler KeyDown { get; set; }

        EventHandler KeyUp { get; set; }
    }

    /// <summary>The panel over a channel's video that visualizers draw on.</summary>
    public interface IDrawingPanel : IPluginArchiveViewer
    {
        double PanelWidth { get; }

        double PanelHeight { get; }

        void AddVisual(Visual visual);

        /// <summary>Removes what was drawn on the panel.</summary>
        void ClearVisual();

        /// <summary>The element the video frame is drawn on (091's panel cuts a plate's picture from it).</summary>
        System.Windows.FrameworkElement GetDrawSurface();

        /// <summary>Raised when the viewer has shown a frame of the archive.</summary>
        event Action ArchiveFrameVisualized;

        /// <summary>Raised when the panel's cell is selected (true) or no longer is.</summary>
        event Action<bool> SelectionChanged;
    }

    /// <summary>The archive viewer under a drawing panel.</summary>
    public interface IPluginArchiveViewer
    {
        /// <summary>An event of that time belongs to the archive frame now shown.</summary>
        bool IsNeedVisualizeEvent(DateTime eventTime);
    }
}
