/*
 * Provides the client side of a people-counting analyst: it shows a modal settings editor over
 * live video, runs a local analyst on the frames while the editor is open, and returns the edited
 * settings. SetSettings builds the editor and its view model and creates a
 * PeopleCountingVideoAnalyst with its motion detector. It then routes host frames to
 * onFrameReceived, and clears the handler and disposes the analyst when the dialog closes. Each
 * frame is decoded, passed through the motion detector and fed to the analyst, whose events
 * settingsControl_GenerateEvent forwards back to the editor. At most about twice a second the
 * editor's current alert is pushed to the analyst, which is rebuilt when the alert needs a
 * different counter type.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using Gardalor;
using Gardalor.Config;
using Gardalor.Analysis;
using Gardalor.Analysis.TrackerNS;
using Gardalor.PluginGUI;
using Gardalor.RealTimeFrameProviding;
using Gardalor.Services;
using PeopleCounting.Client.GUI.Configurator;
using PeopleCounting.Common;
using Tracking.Common.Events;
using TrackResolveEvent = Tracking.Common.Events.TrackResolveEvent;
using MDZone = Gardalor.Analysis.MDZone;

[Gardalor.PluginGUILocalizedName("Tracker.Plugins.PCCountingInternalPluginName")]
[System.Runtime.InteropServices.Guid("3FD6A594-8795-44F9-B1E1-8D53112E518C")]
[Gardalor.PluginHasSettings]
[Gardalor.PluginHasRequiredSettings]
[PluginIdentity]
internal class PeopleCountingAnalystClient
   : Gardalor.Analysis.IVideoAnalystClient, IPeopleCountingClient
{
   #region private fields

   private PeopleCountingVideoAnalyst _videoAnalyst;
   private PeopleCounting.Client.GUI.Configurator.PeopleCountingSettingsEditor _peopleCountingSettingsControl;
   private PeopleCounting.Client.GUI.Configurator.PeopleCountingSettingsEditorVm _peopleCountingSettingsControlVm;
   /// <summary>
   /// Time of the last settings push from onFrameReceived; SetSettings resets it so the first push
   /// waits 500 ms.
   /// </summary>
   private DateTime lastMomentToProcess;
   /// <summary>
   /// Replaced only in CreateVideoAnalyst, so it always belongs to the current analyst.
   /// </summary>
   private TrackingMotionDetector _motionDetector;
   private FrameDecodingService _decService;
   /// <summary>
   /// Settings the current analyst was created with; onFrameReceived compares against them to
   /// decide whether to rebuild.
   /// </summary>
   private ChannelSettings _lastSettings;
   /// <summary>
   /// Канал, в котором был вызван SetSettings
   /// </summary>
   private Guid _channel;
   private IImageResizer _imageResizer;


   #endregion

   #region IVideoAnalystClient implementation

   /// <summary>
   /// Returns the passed settings unchanged unless the dialog is confirmed, otherwise new settings
   /// built from the editor; the analyst created here lives only while the dialog is shown.
   /// </summary>
   public PluginSettings SetSettings(
      Guid channel,
      ISettingsHost settingsHost,
      PluginSettings settings,
      object decodingService,
      IPluginClientToolSet pluginClientToolSet)
   {

       _imageResizer = ImageResizerProvider.GetResizer();

       var channelSettings =
         (Gardalor.Analysis.TrackerNS.ChannelSettings)settings.channelSpecificSettings;

      // Missing channel or general settings fall back to defaults; otherwise the work continues on
      // the result of Clone().
      var resultingSettings = channelSettings == null
         ? Gardalor.Analysis.TrackerNS.ChannelSettings.GetDefaultSettings()
         : channelSettings.Clone();

      var generalSettings = (Gardalor.Analysis.TrackerNS.GeneralSettings)settings.generalSettings;
      var resultingGeneralSettings = generalSettings == null ? new GeneralSettings() : generalSettings.Clone();

      var peopleCountingSettingsEditorVm = new PeopleCountingSettingsEditorVm(settings, settingsHost);
      _peopleCountingSettingsControlVm = peopleCountingSettingsEditorVm;
      _peopleCountingSettingsControl = new PeopleCounting.Client.GUI.Configurator.PeopleCountingSettingsEditor {
              Owner = Application.Current?.Windows.OfType<Window>().SingleOrDefault(x => x.IsActive),
              DataContext = peopleCountingSettingsEditorVm, 
              DrawingControl = {DataContext = peopleCountingSettingsEditorVm.DrawingControlVm}
      };
      _peopleCountingSettingsControl.Initialize(channel);

      var returnSettings = new PluginSettings { 
                                 channelSpecificSettings = resultingSettings,
                                 generalSettings = resultingGeneralSettings
                              };

      _channel = channel;

      // The analyst has to exist before the frames handler is set, because onFrameReceived uses it
      // from the first frame.
      _videoAnalyst = CreateVideoAnalyst(_channel, returnSettings);

      _decService = (FrameDecodingService)decodingService;
      
      #region Executing SetSettingsControl

      // Starts the 500 ms throttle window checked in onFrameReceived.
      lastMomentToProcess = DateTime.UtcNow;

       settingsHost.SetFramesHandler(onFrameReceived);

       try
       {
           // ShowDialog blocks until the editor closes; any result other than true returns the
           // original settings, and the finally block still runs.
           if ( _peopleCountingSettingsControl.ShowDialog() != true )
               return settings;

           var alertSettings = peopleCountingSettingsEditorVm.GetChannelSettings();
           // The editor's alert always goes into the first slot: it is added to an empty list, or
           // it overwrites element 0 and leaves any further alerts as they were.
           if(resultingSettings.Alerts.Count == 0)
               resultingSettings.Alerts.Add(alertSettings);
           else
               resultingSettings.Alerts[0] = alertSettings;
           resultingSettings.UseChannelResetCounterSettings = peopleCountingSettingsEditorVm.PeopleCountingCounterSettingsVm.UseChannelSettings;
           // Reset time and period are copied only when channel-level counter settings are chosen;
           // otherwise resultingSettings keeps its previous values.
           if(resultingSettings.UseChannelResetCounterSettings)
           {
               resultingSettings.ZeroCountingTimeLocal = peopleCountingSettingsEditorVm.PeopleCountingCounterSettingsVm.SelectedCounterSettings.ZeroCountingTimeLocal;
               resultingSettings.CountingPeriodType = peopleCountingSettingsEditorVm.PeopleCountingCounterSettingsVm.SelectedCounterSettings.SelectedResetPeriod;
           }
           returnSettings = new PluginSettings
           {
               channelSpecificSettings = resultingSettings, 
               generalSettings = peopleCountingSettingsEditorVm.GetGeneralSettings()
           };

       }
       finally
       {
           // Frames are stopped before the analyst is disposed, so no frame reaches a disposed
           // analyst.
           settingsHost.SetFramesHandler(null);

           CheckVideoAnalyst();
       }


      #endregion

      return returnSettings;
   }

   public object GetChannelSpecificSettingsCopy(object channelSpecificSettings)
   {
      return SettingsCloner.Clone<object>(channelSpecificSettings);
   }

   /// <summary>
   /// Unsubscribes before disposing so the old analyst can no longer reach the editor through its
   /// events.
   /// </summary>
   private void CheckVideoAnalyst()
   {
      _videoAnalyst.GenerateEvent -= settingsControl_GenerateEvent;
      _videoAnalyst.Dispose();
   }

   /// <summary>
   /// Routes analyst events to the editor by type; each check is independent, so an event runs
   /// every branch whose type it matches.
   /// </summary>
   private void settingsControl_GenerateEvent(RawEvent externalevent, bool generatealarm)
   {
      #region Search and process events
      if (externalevent is PeopleCountingCriticalFpsEvent fps)
      {
         _peopleCountingSettingsControl.ShowFpsMessage(fps.IsFpsCritical, fps.Fps);
      }

      if (externalevent is CountersUpdatedEvent counters)
      {
         // The counts are cast to int for the view model.
         _peopleCountingSettingsControlVm.SetCounters((int)counters.InCount, (int)counters.OutCount);
      }

      if (externalevent is PeopleCountingClusterSizeEvent pcClSz)
      {
         _peopleCountingSettingsControl.DrawClusterRes(pcClSz.ClusterSize);
      }

      if(externalevent is TrackResolveEvent trackResolveEvent)
      {
         _peopleCountingSettingsControl.AddTracks(trackResolveEvent);
      }
      #endregion
   }

   /// <summary>
   /// Runs for each live frame while the dialog is open: it decodes, detects motion and analyzes,
   /// then refreshes the analyst's settings from the editor at most every 500 ms.
   /// </summary>
   private void onFrameReceived(int Width, int Height, int FrameIndex, int colorFormat, byte[] pixelData, int frameIndex)
   {
       DateTime timestamp = DateTime.UtcNow;
       ImageData data = new ImageData(Width, Height, pixelData, timestamp, frameIndex, colorFormat);
       var image = _decService.DecodeToArray(pixelData, Width, Height);

       var motionMap = _motionDetector.ProcessWithSomeTiling(image);

      // Frames for which the detector returns no motion map are not analyzed and also skip the
      // settings refresh.
      if (motionMap is null) return;

       _videoAnalyst.ProcessFrame(data, motionMap, null);

      _peopleCountingSettingsControl.OnNewFrameCame(Width, Height);

      var millisecondsSinceLastProcessed = (timestamp - lastMomentToProcess).TotalMilliseconds;


      // Example: with lastMomentToProcess at 0 ms, frames at 200 and 400 ms return here, while a
      // frame at 600 ms pushes settings and restarts the window.
      if (millisecondsSinceLastProcessed < 500) return;

      lastMomentToProcess = timestamp;

      // Only the editor's alert is added to otherwise default channel settings, and no general
      // settings are passed.
      var newSettings = ChannelSettings.GetDefaultSettings();
      newSettings.Alerts.Add(_peopleCountingSettingsControlVm.GetChannelSettings());
      
      var newPluginSettings = new PluginSettings {
                                  channelSpecificSettings = newSettings
                              };
          
      _videoAnalyst.ShowSettings(Guid.Empty, null, newPluginSettings);

      // Asks whether the new settings and the creation-time settings need a flow counter; the
      // analyst is kept when both answers match.
      var sameCounterTypeNeeded = ChannelSettings.NeedFlowPeopleCounter(newSettings) == ChannelSettings.NeedFlowPeopleCounter(_lastSettings);

      if (sameCounterTypeNeeded) return;

      // Otherwise the old analyst is unhooked and disposed and a new one is built, which also
      // replaces the motion detector and _lastSettings.
      CheckVideoAnalyst();

      _videoAnalyst = CreateVideoAnalyst(_channel, newPluginSettings);
   }

   /// <summary>
   /// Builds an analyst with cluster events on, one motion zone taken from a default MDZoneDef and
   /// a toolset holding only the image resizer, and subscribes the editor's handler before
   /// Initialize.
   /// </summary>
   private PeopleCountingVideoAnalyst CreateVideoAnalyst(Guid channel, PluginSettings settings)
   {
      var result = new PeopleCountingVideoAnalyst();
      result.ClusterEventsEnabled = true;

      var channelSettings = settings.channelSpecificSettings as ChannelSettings;
      // Ensures there is at least one people-counting alert; with null channel settings the lifted
      // comparison is false and nothing is added.
      if (channelSettings?.Alerts.Count <= 0)
         channelSettings.Alerts.Add(new AlertSettings(AlertType.PeopleCounting));

      var environment = new PluginEnvironment() {
                           pluginSettings = settings, 
                           channelSettings = new AnalystEnvironment()
                        };

      var zone = new MDZoneDef();
      var crator = new MDZone(zone.Map, 10f, zone.MinObjWidth, zone.MinObjHeight, zone.ZoneId);
      environment.channelSettings.mdZones = new List<MDZone>() {crator};

      var toolSet = new PluginAnalystToolSet(null, null, _imageResizer, null);

      // Subscribing first lets any events raised during Initialize reach the editor.
      result.GenerateEvent += settingsControl_GenerateEvent;
      result.Initialize(channel, toolSet, environment);

      // A new detector covering the full frame, with FullAnalyzeFPS set to 5, is made with each
      // analyst.
      _motionDetector = new PeopleCountingMotionDetector() { FullAnalyzeFPS = 5 };
      _motionDetector.AddFullFrameZone();
      
      // Becomes the baseline for the counter-type check in onFrameReceived.
      _lastSettings = SettingsCloner.Clone<ChannelSettings>(settings.channelSpecificSettings as ChannelSettings);

      return result;
   }

   /// <summary>
   /// Always asks for a decoding service, which SetSettings casts to FrameDecodingService.
   /// </summary>
   public bool NeedFrameDecodingService()
   {
      return true;
   }

   public List<VideoAnalystZone> GetZones(object channelSpecificSettings)
   {
      var result = new List<VideoAnalystZone>();

      // Any other settings type, or a null alert list, gives an empty list; otherwise each alert
      // gives one zone keyed by its processor guid and named after the alert.
      if (!(channelSpecificSettings is ChannelSettings settings) || settings.Alerts == null) return result;

      result.AddRange(
         settings.Alerts.Select(alertSettings => new VideoAnalystZone(alertSettings.ProcessorGuid, alertSettings.Name)));
      return result;
   }

   public IReportSettingsControl CreateReportSettingsControl(
      Gardalor.ScheduledReports.IScheduledReportSettings reportSettings,
      IPluginClientToolSet pluginClientToolSet)
   {
      // Null or other report settings types fall back to the defaults.
      var settings = (reportSettings as PeopleCountingScheduledReportSettings)
                     ?? PeopleCountingScheduledReportSettings.GetDefaultSettings();

      return new ScheduledReportSettingsControl(settings);
   }
   #endregion
}
