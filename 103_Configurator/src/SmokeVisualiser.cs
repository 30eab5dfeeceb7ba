/*
 * Draws smoke detections on the live video panel using the shared drawing in SmokeFireVisualiser,
 * titling them with the smoke event names. Its menu entry exists only when the channel settings
 * enable smoke detection. The entry toggles visualiserParams.DrawSmoke and clears the drawing when
 * it is switched off. While DrawSmoke is false, every incoming event is ignored.
 */
using GUISDK.Themes;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Gardalor.GUI;
using Gardalor.RealTimeFrameProviding;
using SmokeFireDetectorLogic;
using Gardalor;
using GUISDK.Controls;

class SmokeVisualiser : SmokeFireVisualiser
{
    MenuAction showEventsMenu; // menu for off/on events

    readonly DrawingVisual eventsVisual = new DrawingVisual();

    public SmokeVisualiser(Guid pluginId) : base(pluginId)
    {
    }

    public override string FireEventName => Localization.Strings.Plugins.SmokeFireDetector.SmokeEventName;

    public override string PossibleFireEventName => Localization.Strings.Plugins.SmokeFireDetector.PossibleSmokeEventName;

    public override DrawingVisual RenderVisual
    {
        get { return eventsVisual; }
    }

    public override void Initialize(Guid pluginId, IPluginClientToolSet toolSet, IPluginVisualizerSet visualizerSet)
    {
        // This must run first, because settings and visualiserParams used below are assigned
        // there.
        base.Initialize(pluginId, toolSet, visualizerSet);

        if (!settings.DetectSmoke) 
            return;

        showEventsMenu = new MenuAction(3, int.MaxValue - 1, null)
        {
            IsPlugin = true,
            IsCheckable = true,
            IsChecked = visualiserParams.DrawSmoke,
            Header = Localization.Strings.Plugins.SmokeFireDetector.ShowSmokeEvents,
            Command = new RelayCommand(x =>
            {
                visualiserParams.DrawSmoke = showEventsMenu.IsChecked;
                if (!visualiserParams.DrawSmoke)
                {
                    Clear();
                }
            })
        };
        RegisterPluginMenuAction(showEventsMenu);
    }

    public override void ProcessEvent(Guid channelId, RawEvent chEv, bool isAlarm)
    {
        if (!visualiserParams.DrawSmoke)
            return;

        // Both handlers receive every event, and each returns early for types other than its own.
        ProcessVisualisatorAlarmEvent<SmokeVisualisatorEvent>(chEv);
        ProcessAlarmEvent<SmokeAlarmEvent>(chEv);
    }

    protected override void ApplyDefaults()
    {
        // Checking the entry and running its command turns DrawSmoke on exactly as a user click
        // would.
        showEventsMenu.IsChecked = true;
        ((MenuAction)showEventsMenu).Command.Execute(null);
    }
}
