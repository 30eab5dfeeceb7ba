using System;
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
            RegisterPluginMenuAction = MenuActions.Add;
        }

        public Guid Id { get; private set; }

        /// <summary>Adds an item to the menu of the channel's video (the client sets where it goes; kept in MenuActions).</summary>
        protected Action<MenuAction> RegisterPluginMenuAction { get; set; }

        /// <summary>The menu items the visualizer added.</summary>
        public System.Collections.Generic.List<MenuAction> MenuActions { get; } = new System.Collections.Generic.List<MenuAction>();

        /// <summary>What the visualizer draws.</summary>
        public abstract DrawingVisual RenderVisual { get; }

        /// <summary>The panel it draws on.</summary>
        protected IDrawingPanel DrawPanel { get; private set; }

        protected IPluginClientToolSet PluginClientToolset { get; private set; }

        public virtual void Initialize(Guid channelId, IPluginClientToolSet toolSet, IPluginVisualizerSet visualizerSet)
        {
            PluginClientToolset = toolSet;
            DrawPanel = visualizerSet.DrawingPanel;
        }

        /// <summary>An event of the channel.</summary>
        public virtual void ProcessEvent(Guid channelId, RawEvent rawEvent, bool isAlarm)
        {
        }

        /// <summary>Turns the visualizer's display on, as the client does for a view shown the first time.</summary>
        protected virtual void EnableByDefault()
        {
        }

        /// <summary>Removes what the visualizer has drawn.</summary>
        public virtual void Clear()
        {
        }
    }

    /// <summary>What the client gives a visualizer to draw with.</summary>
    public interface IPluginVisualizerSet
    {
        IDrawingPanel DrawingPanel { get; }

        /// <summary>The visualizer's parameters kept for the view.</summary>
        PluginVisualizerParams VisualizeParams { get; }
    }

    /// <summary>The panel over a channel's video that visualizers draw on.</summary>
    public interface IDrawingPanel
    {
        double PanelWidth { get; }

        double PanelHeight { get; }

        void AddVisual(Visual visual);
    }
}
