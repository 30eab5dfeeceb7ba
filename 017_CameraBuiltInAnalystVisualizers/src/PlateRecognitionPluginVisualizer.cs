/*
 * Plug-in visualizer for camera built-in plate recognition events that works in one of two modes.
 * In archive mode it hands each event to a drawer that renders into a DrawingVisual it owns.
 * Otherwise it feeds events to a live panel router and adds a checkable channel menu item that
 * turns that feed on and off. Both controllers are created in Initialize and are reached through
 * null-conditional calls, so ProcessEvent does nothing before Initialize has run. The feed's
 * on/off state is read from the visualizer set's params object and written back to it, and Release
 * disposes whichever controllers exist.
 */
using System;
using GUISDK.Controls;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Gardalor;
using Gardalor.GUI;
using Gardalor.RealTimeFrameProviding;
using Basic.Device.Analysts.PlateRecognition;
using CameraBuiltInAnalystVisualizers.PlateRecognitionVisualizer.Config;

public class PlateRecognitionPluginVisualizer : PluginVisualiser
    {
        private PlateRecognitionDrawer _archiveVisualizerController;
        private MenuAction _showMenuAction;
        private PlateEventRouter _feedVisualizerController;
        private IPluginVisualizerSet _pluginVisualizerSet;
        /// <summary>
        /// Created once with the instance and returned by RenderVisual; the archive drawer receives
        /// it in Initialize and draws into it.
        /// </summary>
        private readonly DrawingVisual _containerVisual = new DrawingVisual();
        /// <summary>
        /// The constructor of the plug-in visualizer.
        /// </summary>
        /// <param name="pluginVisualizerId">Unique plug-in identifier</param>
        public PlateRecognitionPluginVisualizer(Guid pluginVisualizerId)
            : base(pluginVisualizerId)
        {
        }

       //<summary>
       // Returns the DrawingVisual created by the plug-in itself.
       //</summary>
 public override DrawingVisual RenderVisual
        {
            get
            {
                return _containerVisual;
            }
        }
  //<summary>
       //The Initialize method.
       //This method is called immediately after the constructor and is similar to it.
       //Unlike the constructor, all tools are already exist, and full access to application resources is available.
       //</summary>
 public override void Initialize(Guid pluginVisualizerId, IPluginClientToolSet pluginClientToolSet, IPluginVisualizerSet pluginVisualizerSet)
        {
            // Kept so that the menu handler can later write the feed state back to the params.
            _pluginVisualizerSet = pluginVisualizerSet;
            base.Initialize(pluginVisualizerId, pluginClientToolSet, pluginVisualizerSet);

            if (ArchiveMode)
            {
                // Disposes any drawer from an earlier Initialize before the new one replaces it.
                _archiveVisualizerController?.Dispose();
                _archiveVisualizerController = new PlateRecognitionDrawer(DrawPanel, ControlsContrainer, _containerVisual);
            }
            else
            {
                // Disposing an earlier router removes its panel and event subscriptions before a
                // new one is attached to the same canvas.
                _feedVisualizerController?.Dispose();
                _feedVisualizerController = new PlateEventRouter(pluginVisualizerId, pluginClientToolSet, ControlsContrainer, DrawPanel);

                // Creates the params object if none is stored yet, so the menu item and router
                // below always get a value.
                var visualizerParams = GetPluginVisualizerParams(pluginVisualizerSet);

                // The menu item's initial check state mirrors the stored setting, and clicking it
                // runs showAction.
                _showMenuAction = new MenuAction(MenuPos.ChannelProperties, int.MaxValue - 1, null)
                {
                    IsPlugin = true,
                    IsCheckable = true,
                    IsChecked = visualizerParams.IsPlateFeedDisplayed,
                    Header = Localizer.GetLocalizedString("Plugins.Cameras.Analysts.Visualizers.PlateRecognitionShowPanel")
                    ,
                    Command = new RelayCommand(showAction)
                };

                RegisterPluginMenuAction(_showMenuAction);

                // Applies the stored setting to the new router so that the feed matches the menu
                // item's check state.
                _feedVisualizerController?.SetPlateFeedDisplayed(visualizerParams.IsPlateFeedDisplayed);
            }
        }

 public override void Release()
        {
            _archiveVisualizerController?.Dispose();
            _feedVisualizerController?.Dispose();
            base.Release();
        }

        public override void Clear()
        {
        }

        public override void ProcessEvent(Guid channelId, RawEvent rawEvent, bool isAlarm)
        {
            try
            {
                // Events of any other type are ignored.
                var rawEventAsPr = rawEvent as CameraBuiltInPlateRecognitionEvent;
                if (rawEventAsPr == null)
                {
                    return;
                }

                // In archive mode only the latest event is handed on; in live mode each event
                // becomes a list entry together with its alarm flag.
                if (ArchiveMode)
                {
                    _archiveVisualizerController?.SetLastEvent(rawEventAsPr);
                }
                else
                {
                    _feedVisualizerController?.DrawRecognizedPlate(rawEventAsPr, isAlarm);
                }
            }
            catch (Exception e)
            {
                Logger.Exception(e, @"Error while visualizing plate recognition event");
            }
        }
    //<summary>
    //Gets or creates visualizer params
    //</summary>
 private static CameraBuiltInPlateRecognitionVisualizerParams GetPluginVisualizerParams(IPluginVisualizerSet pluginVisualizerSet)
        {
            // With no stored params, a new object is created with constructor argument false and
            // stored on the set so later reads find it.
            if (pluginVisualizerSet.VisualizeParams.ParamsRef == null)
            {
                pluginVisualizerSet.VisualizeParams.ParamsRef = new CameraBuiltInPlateRecognitionVisualizerParams(false);
            }
            // If ParamsRef holds an object of another type, this cast throws.
            return (CameraBuiltInPlateRecognitionVisualizerParams)pluginVisualizerSet.VisualizeParams.ParamsRef;
        }
    //<summary>
    //Sets visibility state for plate feed
    //</summary>
 private void ApplyAndSaveShowPlateFromState()
        {
            // Reads the check state from the menu action as a WPF MenuItem.
            var isChecked = ((System.Windows.Controls.MenuItem)_showMenuAction).IsChecked;
            // The feed is switched even when the state cannot be saved below.
            _feedVisualizerController?.SetPlateFeedDisplayed(isChecked);
            // Unlike the cast in GetPluginVisualizerParams, this uses as, so params of another
            // type only skip the save.
            var visualizerParams = _pluginVisualizerSet.VisualizeParams.ParamsRef as CameraBuiltInPlateRecognitionVisualizerParams;
            if (visualizerParams == null)
            {
                return;
            }
            // Stores the state in the params object held by the visualizer set.
            visualizerParams.IsPlateFeedDisplayed = isChecked;
        }
    //<summary>
    //Menu action event handler
    //</summary>
 private void showAction(object parameter)
        {
            ApplyAndSaveShowPlateFromState();
        }
    }
