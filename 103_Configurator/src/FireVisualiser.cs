/*
 * Draws fire detections on the live video panel, using the shared rectangle drawing in
 * SmokeFireVisualiser. Initialize adds a checkable menu entry, but only when the channel settings
 * enable fire detection. Toggling the entry writes visualiserParams.DrawFire and clears the
 * drawing when it is switched off. ProcessEvent drops every event while DrawFire is false;
 * otherwise it hands the event to both base handlers, each of which ignores types other than its
 * own.
 */
using Gardalor;
using GUISDK.Controls;
using Gardalor.GUI;
using Gardalor.RealTimeFrameProviding;
using GUISDK.Themes;
using SmokeFireDetectorLogic;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

class FireVisualiser : SmokeFireVisualiser
{
    MenuAction showEventsMenu; // menu for off/on events

    readonly DrawingVisual eventsVisual = new DrawingVisual();

    public FireVisualiser(Guid pluginId) : base(pluginId)
    {
    }

    public override string FireEventName => Localization.Strings.Plugins.SmokeFireDetector.FireEventName;

    public override string PossibleFireEventName => Localization.Strings.Plugins.SmokeFireDetector.PossibleFireEventName;

    public override DrawingVisual RenderVisual => eventsVisual;

    public override void Initialize(Guid pluginId, IPluginClientToolSet toolSet, IPluginVisualizerSet visualizerSet)
    {
        base.Initialize(pluginId, toolSet, visualizerSet);

        // Returning here leaves showEventsMenu null, so no menu entry is registered for this
        // channel.
        if (!settings.DetectFire)
            return;

        showEventsMenu = new MenuAction(3, int.MaxValue - 1, null)
        {
            IsPlugin = true,
            IsCheckable = true,
            IsChecked = visualiserParams.DrawFire,
            Header = Localization.Strings.Plugins.SmokeFireDetector.ShowFireEvents,
            Command = new RelayCommand(x =>
            {
                visualiserParams.DrawFire = showEventsMenu.IsChecked;
                if (!visualiserParams.DrawFire)
                {
                    Clear();
                }
            })
        };
        RegisterPluginMenuAction(showEventsMenu);
    }

    public override void ProcessEvent(Guid channelId, RawEvent chEv, bool isAlarm)
    {
        if (!visualiserParams.DrawFire)
            return;

        ProcessVisualisatorAlarmEvent<FireVisualisatorEvent>(chEv);
        ProcessAlarmEvent<FireAlarmEvent>(chEv);
    }

    protected override void ApplyDefaults()
    {
        // Checking the entry and running its command sets DrawFire to true through the same path
        // as a user click.
        showEventsMenu.IsChecked = true;
        ((MenuAction)showEventsMenu).Command.Execute(null);
    }
}
