/*
 * Draws tracker output over a video panel into one WPF DrawingVisual: object rectangles, recent
 * track polylines, alert zones and lines, and highlighted alert boxes. ProcessEvent is the single
 * entry point. A frame-begin event opens a fresh drawing context and draws zones and pending
 * alerts. Resolve events that arrive before the frame ends add rectangles and update the track
 * list. A frame-end event draws the track lines, drops stale tracks and closes the context. Alert
 * settings come from zone update events, from the archive, or from a channel settings command run
 * on a thread-pool thread, and _syncRoot guards the request flags shared with that thread.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Gardalor;
using Gardalor.Analysis.TrackerNS;
using Gardalor.Archiving;
using Gardalor.Exceptions.Analysis;
using Gardalor.GUI;
using Gardalor.RealTimeFrameProviding;
using Alrelin.ZalraRo;
using GUISDK.Themes;
using Localization.Strings;

// ReSharper disable once CheckNamespace
public class TrackerVisualizer : PluginVisualiser
{
    private IPluginClientToolSet clientToolSet;
    /// <summary>
    /// Tracks drawn as polylines at frame end, keyed by Guid; AddTrackToList replaces an entry with
    /// the same Guid instead of adding a second one.
    /// </summary>
    private readonly List<OneTrackBuilder> tracks;
    /// <summary>
    /// Alert zones and lines drawn at each frame begin; null until a settings reply or a zone
    /// update event supplies them.
    /// </summary>
    private List<AlertSettings> _alerts;
    /// <summary>
    /// Stays empty until CheckSettings first returns true, so until then every event with a channel
    /// id runs CheckSettings again.
    /// </summary>
    private Guid _sourceChannelId;
    private IArchiveEventsReader archiveEventsReader;
    /// <summary>
    /// Written on both the UI path and the worker thread, so it is read and written only under
    /// _syncRoot.
    /// </summary>
    private bool commandSending;
    private bool _needSendCommand;
    /// <summary>
    /// Alerts redrawn on every frame until their AlertEntry lifetime runs out.
    /// </summary>
    private readonly List<AlertEntry> _eventsToDisplay;
    /// <summary>
    /// Non-null only while a frame is open, or briefly while a single alert is drawn outside a
    /// frame; every drawing method depends on it.
    /// </summary>
    private DrawingContext drawingContext;
    private readonly DrawingVisual _visual = new DrawingVisual();
    private readonly object _syncRoot = new object();
    /// <summary>
    /// MinValue lets the first CheckSettings call send a request at once, without waiting out the
    /// retry timeout.
    /// </summary>
    private DateTime _prevTryGetSettingsTime = DateTime.MinValue;

    public override DrawingVisual GetVisual()
    {
        return _visual;
    }

    public override void ResetDrawing()
    {
        // Closes a context left open by an unfinished frame, then opens and closes an empty one so
        // the visual is left blank.
        try
        {
            if (drawingContext != null)
            {
                drawingContext.Close();
                drawingContext = null;
            }
        }
        catch (Exception ex)
        {
            Logger.LogOldException(ex, "tracker visualizer drawinf context clear");
        }
        _visual.RenderOpen().Close();
    }



    public TrackerVisualizer(Guid pluginUid)
        : base(pluginUid)
    {
        tracks = new List<OneTrackBuilder>();
        _sourceChannelId = Guid.Empty;
        _alerts = null;
        _eventsToDisplay = new List<AlertEntry>();
    }

    /// <summary>
    /// Shared parameter object that keeps the three layer flags; the menu handlers write into it.
    /// </summary>
    private TrackerVisualizerParams visualizeParam;

    MenuAction ShowTracksMenu;
    MenuAction ShowZonesMenu;
    MenuAction ShowSmallRectsMenu;

    void OnShowTracksChanged(object _)
    {
        // The handler ignores its argument and copies the menu state, so ApplyDefaultSettings can
        // call it with null.
        visualizeParam.IsDrawTracks = ShowTracksMenu.IsChecked;
    }

    void OnShowZonesChanged(object _)
    {
        visualizeParam.IsDrawZones = ShowZonesMenu.IsChecked;
    }

    void OnShowSmallRectsChanged(object _)
    {
        visualizeParam.IsDrawTrackRects = ShowSmallRectsMenu.IsChecked;
    }

    void CreateMenu()
    {
        ShowTracksMenu = new MenuAction
        {
            IsCheckable = true,
            Header = Tracker.Visualisator.ShowTracks,
            IsChecked = visualizeParam.IsDrawTracks,
            Command =
                new RelayCommand(OnShowTracksChanged)
        };
        ShowZonesMenu = new MenuAction
        {
            IsCheckable = true,
            Header = Tracker.Visualisator.ShowZones,
            IsChecked = visualizeParam.IsDrawZones,
            Command =
                new RelayCommand(OnShowZonesChanged)
        };
        ShowSmallRectsMenu = new MenuAction
        {
            IsCheckable = true,
            Header = Tracker.Visualisator.ShowObjects,
            IsChecked = visualizeParam.IsDrawTrackRects,
            Command =
                new RelayCommand(OnShowSmallRectsChanged)
        };
        // Parent menu that groups the three check items and is registered as a plugin menu.
        var trakingMenu = new MenuAction(3, Int32.MaxValue - 1)
        {
            Header = Tracker.Visualisator.Tracking,
            IsPlugin = true
        };
        trakingMenu.Items.Add(ShowZonesMenu);
        trakingMenu.Items.Add(ShowTracksMenu);
        trakingMenu.Items.Add(ShowSmallRectsMenu);
        RegisterPluginMenuAction(trakingMenu);
    }


    public override void Initialize(Guid pluginId, IPluginClientToolSet toolSet, IPluginVisualizerSet visualizerSet)
    {
        base.Initialize(pluginId, toolSet, visualizerSet);
        // The params object is created only when the set has none; otherwise the existing one is
        // reused. It must be assigned before CreateMenu, which reads its flags as the initial
        // check states.
        var vp = visualizerSet.VisualizeParams;
        if (vp.ParamsRef == null)
            vp.ParamsRef = TrackerVisualizerParams.Create();
        visualizeParam = (TrackerVisualizerParams)vp.ParamsRef;

        CreateMenu();

        clientToolSet = toolSet;

        archiveEventsReader = toolSet.ArchiveEventsReader;
        // The visual is added once here; later frames only reopen it with RenderOpen.
        DrawPanel.AddVisual(_visual);
    }

    /// <summary>
    /// Converts a centre-based box in library units into a top-left panel rect. A corner that
    /// would fall before the edge is clamped to zero.
    /// </summary>
    public static Rect GetNormRect(GroupDescription blob, double width, double height)
    {
        // Example: realX 100 and realW 300 give 100 - 150 = -50, which is raised to 0 before the
        // cast to ushort. Width and height are converted unchanged, so the box keeps its size.
        var nr = new Rect
        {
            X = EventAlertCrdConvertor.ConvertLibToIfaceCrd((ushort)Math.Max(0, blob.realX - blob.realW / 2), width),
            Y = EventAlertCrdConvertor.ConvertLibToIfaceCrd((ushort)Math.Max(0, blob.realY - blob.realH / 2), height),
            Width = EventAlertCrdConvertor.ConvertLibToIfaceCrd(blob.realW, width),
            Height = EventAlertCrdConvertor.ConvertLibToIfaceCrd(blob.realH, height)
        };

        return nr;
    }

    /// <summary>
    /// Same centre-to-corner conversion as the GroupDescription overload, applied to the blob's x,
    /// y, w and h. This overload does not raise the corner to zero.
    /// </summary>
    public static Rect GetNormRect(BlobEx blob, double width, double height)
    {
        var nr = new Rect
        {
            X = EventAlertCrdConvertor.ConvertLibToIfaceCrd((ushort)(blob.Blob.x - blob.Blob.w / 2), width),
            Y = EventAlertCrdConvertor.ConvertLibToIfaceCrd((ushort)(blob.Blob.y - blob.Blob.h / 2), height),
            Width = EventAlertCrdConvertor.ConvertLibToIfaceCrd(blob.Blob.w, width),
            Height = EventAlertCrdConvertor.ConvertLibToIfaceCrd(blob.Blob.h, height)
        };

        return nr;
    }

    /// <summary>
    /// Converts only the blob centre. DrawTracks joins these centres into lines.
    /// </summary>
    public static Point GetNormPoint(BlobEx blob, double width, double height)
    {
        var p = new Point
        {
            X = EventAlertCrdConvertor.ConvertLibToIfaceCrd(blob.Blob.x, width),
            Y = EventAlertCrdConvertor.ConvertLibToIfaceCrd(blob.Blob.y, height)
        };

        return p;
    }

    internal static void AddTrackToList(OneTrackBuilder builder, List<OneTrackBuilder> list)
    {
        bool exists = false;
        // The loop breaks right after the replacement, so the list is never enumerated after it
        // changes.
        foreach (var otb in list)
            if (otb.Guid == builder.Guid)
            {
                int idx = list.IndexOf(otb);
                list[idx] = builder;
                exists = true;
                break;
            }
        if (!exists)
        {
            list.Add(builder);
        }
    }

    internal static void DeleteTrackFromList(OneTrackBuilder otb, List<OneTrackBuilder> list)
    {
        DeleteTrackFromList(otb.Guid, list);
    }

    internal static void DeleteTrackFromList(Guid id, List<OneTrackBuilder> list)
    {
        // Removes only the first entry with the id and breaks at once. An id that is not found
        // leaves the list unchanged.
        foreach (var tb in list)
            if (tb.Guid == id)
            {
                list.Remove(tb);
                break;
            }
    }


    void DrawLine(BlobEx b1, BlobEx b2, double width, double height, Pen pen)
    {
        var p1 = GetNormPoint(b1, width, height);
        var p2 = GetNormPoint(b2, width, height);

        drawingContext.DrawLine(pen, p1, p2);
    }

    void DrawTracks()
    {
        // Reads the menu item directly rather than visualizeParam.
        if (!ShowTracksMenu.IsChecked)
            return;

        double width = DrawPanel.PanelWidth;
        double height = DrawPanel.PanelHeight;

        foreach (var trackBuilder in tracks)
        {
            // A line needs two points, and a track whose newest blob is lost is not drawn.
            if (trackBuilder.TrackList.Count < 2)
                continue;
            if (trackBuilder.LastBlob.IsLost)
                continue;
            var trackId = trackBuilder.Guid;
            // Each track gets the same colour on every frame because GetColor derives it only from
            // the Guid.
            var pen = new Pen(new SolidColorBrush(GetColor(trackId)), 2);
            BlobEx previous = trackBuilder.TrackList[trackBuilder.TrackList.Count - 1];
            // Only the newest MaxTrackPointsCount points are joined. Example: 15 points give
            // minIndex 5, so the loop runs from index 13 down to 5. That draws 9 segments through
            // points 14 to 5.
            int minIndex = Math.Max(0, trackBuilder.TrackList.Count - MaxTrackPointsCount);
            for (int index = trackBuilder.TrackList.Count - 2; index >= minIndex; --index)
            {
                var be = trackBuilder.TrackList[index];
                DrawLine(previous, be, width, height, pen);
                previous = be;
            }
        }
    }

    internal static void CheckOldTracks(List<OneTrackBuilder> list)
    {
        DateTime now = DateTime.Now;
        // A track that has not been resolved for more than OldTrackTimeout (1 minute) is removed.
        // Removal happens after the query is copied with ToList, so the list is not changed while
        // it is enumerated.
        var old = list.Where(otb => otb.PrevDrawTime + OldTrackTimeout < now).ToList();
        foreach (var ot in old)
            list.Remove(ot);
    }

    private void DrawTrackResolveEvent(TrackResolveEvent trev)
    {
        if (drawingContext == null)
            return;
        // A lost track is removed and nothing is drawn for it.
        if (trev.Track != null && trev.Track.IsLost)
        {
            DeleteTrackFromList(trev.Track, tracks);
            return;
        }

        double width = DrawPanel.PanelWidth;
        double height = DrawPanel.PanelHeight;

        Rect nr;
        if (trev.Track != null)
        {
            var otb = trev.Track;
            // Upserting and refreshing PrevDrawTime keeps the track from being pruned by
            // CheckOldTracks. This runs even when rectangles are hidden, so track lines still
            // work.
            AddTrackToList(otb, tracks);
            otb.PrevDrawTime = DateTime.Now;

            nr = GetNormRect(otb.LastBlob.Group, width, height);
        }
        else
        {
            // An event without a track is drawn from its own blob.
            nr = GetNormRect(trev.LastBlob, width, height);
        }

        // The check comes after the list update, so turning rectangles off hides only the filled
        // boxes.
        if(!ShowSmallRectsMenu.IsChecked)
            return;
        var brush = new SolidColorBrush(GetColor(trev.TrackGuid));
        drawingContext.DrawRectangle(brush, null, nr);
    }

    private void DrawSmoothTrackEvent(SmoothTrackEvent trev)
    {
        // A smoothed track replaces the raw one, so the raw polyline for that id stops being
        // drawn. The loop breaks at once after Remove.
        foreach (var track in tracks)
            if (track.Guid == trev.ID)
            {
                tracks.Remove(track);
                break;
            }
    }

    /// <summary>
    /// Alert points are stored as 0..1 fractions of the panel. Example: (0.25, 0.5) on an 800x600
    /// panel gives (200, 300).
    /// </summary>
    Point ToPanelPoint(Point p0, double width, double height)
    {
        Point p2 = new Point
        {
            X = p0.X * width,
            Y = p0.Y * height
        };
        return p2;
    }

    Pen CreatePen(bool bold, bool solid)
    {
        // Bold uses the orange brush at 2 px; otherwise the light brush at 1 px is used. A
        // non-solid pen is dashed.
        Brush mainBrush;
        if (bold)
            mainBrush = StyleDictionary.OrangeBrush;
        else if (solid)
            mainBrush = StyleDictionary.LightBrush;
        else
            mainBrush = StyleDictionary.LightBrush;

        Pen mainPen = bold ? new Pen(mainBrush, 2) : new Pen(mainBrush, 1);
        if (!solid)
        {
            mainPen.DashStyle = DashStyles.Dash;
        }
        return mainPen;
    }

    void DrawZoneAlert(AlertSettings tae, bool bold)
    {
        Pen mainPen = CreatePen(bold, true);
        // Each edge is stroked twice, first solid and then dashed, with the same brush and width.
        Pen backPen = CreatePen(bold, false);

        double currentWidth = DrawPanel.PanelWidth;
        double currentHeight = DrawPanel.PanelHeight;

        // Starting from the last point makes the first segment join the last vertex to the first,
        // so the polygon is closed. At least one point is expected.
        var prev = ToPanelPoint(tae.Points[tae.Points.Count - 1], currentWidth, currentHeight);

        for (int i = 0; i < tae.Points.Count; ++i)
        {
            Point current = ToPanelPoint(tae.Points[i], currentWidth, currentHeight);
            drawingContext.DrawLine(mainPen, prev, current);
            drawingContext.DrawLine(backPen, prev, current);
            prev = current;
        }
    }

    void DrawLineAlert(AlertSettings tae, bool bold)
    {
        Pen mainPen = CreatePen(bold, true);
        Pen backPen = CreatePen(bold, false);

        double currentWidth = DrawPanel.PanelWidth;
        double currentHeight = DrawPanel.PanelHeight;

        // A line alert uses only its first two points.
        var p1 = ToPanelPoint(tae.Points[0], currentWidth, currentHeight);
        var p2 = ToPanelPoint(tae.Points[1], currentWidth, currentHeight);

        drawingContext.DrawLine(mainPen, p1, p2);
        drawingContext.DrawLine(backPen, p1, p2);

        // The six points are overwritten by each GetArrowCrd call, which fills three segments per
        // arrow.
        Point a1 = new Point(), a2 = new Point(), b1 = new Point(), b2 = new Point(), c1 = new Point(), c2 = new Point();

        // Left2Right draws only the first arrow and Right2Left draws only the second. Any other
        // direction draws both.
        if (tae.Direction != Direction.Right2Left)
        {
            DrawArrowHelper.GetArrowCrd(true, p1.X, p1.Y, p2.X, p2.Y,
                ref a1, ref a2, ref b1, ref b2, ref c1, ref c2);

            drawingContext.DrawLine(mainPen, a1, a2);
            drawingContext.DrawLine(mainPen, b1, b2);
            drawingContext.DrawLine(mainPen, c1, c2);

            drawingContext.DrawLine(backPen, a1, a2);
            drawingContext.DrawLine(backPen, b1, b2);
            drawingContext.DrawLine(backPen, c1, c2);
        }

        if (tae.Direction != Direction.Left2Right)
        {
            DrawArrowHelper.GetArrowCrd(false, p1.X, p1.Y, p2.X, p2.Y,
                ref a1, ref a2, ref b1, ref b2, ref c1, ref c2);

            drawingContext.DrawLine(mainPen, a1, a2);
            drawingContext.DrawLine(mainPen, b1, b2);
            drawingContext.DrawLine(mainPen, c1, c2);

            drawingContext.DrawLine(backPen, a1, a2);
            drawingContext.DrawLine(backPen, b1, b2);
            drawingContext.DrawLine(backPen, c1, c2);
        }
    }

    void DrawAlertSettings(AlertSettings tae, bool bold)
    {
        if (drawingContext == null)
            return;

        // Zone alerts are drawn as closed polygons and all others as a line with direction arrows.
        if (tae.IsZoneAlert)
            DrawZoneAlert(tae, bold);
        else
            DrawLineAlert(tae, bold);
    }

    private void DrawAlertEvent(TrackAlertEvent evnt)
    {
        if (drawingContext == null)
            return;

        AlertSettings a = null;
        if (evnt.AlertSettings != null)
        {
            a = evnt.AlertSettings;
        }
        else
        {
            // When the event carries no settings, archived zone-element events for the source
            // channel are searched. The window runs from 15 minutes before the event to 2 minutes
            // after it. The first event with a matching AlertZoneID supplies the settings.
            var selected = new List<Guid> { _sourceChannelId };
            var end = evnt.EventTime + TimeSpan.FromMinutes(2);
            var stt = evnt.EventTime - TimeSpan.FromMinutes(15);
            FindSpecialEventsResult res = archiveEventsReader.FindSpecialEvents(
                new SpecialEventsSearchParams(selected.ToSelectedItemsStrict(), typeof(TrackAlertZoneElementEvent).GUID,
                    SelectedItems<EventCategories>.CreateAll(), stt, end, true, 0,
                    1000));

            if (res != null && res.Events != null)
            {
                foreach (IArchiveEvent ev in res.Events)
                {
                    TrackAlertZoneElementEvent alPosEv = (TrackAlertZoneElementEvent)ev.RawEvent;
                    if (alPosEv.AlertZoneID == evnt.AlertZoneID)
                    {
                        a = alPosEv.Settings;
                        break;
                    }
                }
            }
        }


        // Missing settings only skip the zone outline; the alert box is still drawn.
        if (a != null)
            DrawAlertSettings(a, true);

        double currentWidth = DrawPanel.PanelWidth;
        double currentHeight = DrawPanel.PanelHeight;

        // The event stores the box centre and size as panel fractions. Example: XIface 0.5 and
        // WIface 0.2 on an 800 px panel give width 160 and left edge 400 - 80 = 320.
        double iw = evnt.WIface * currentWidth;
        double ih = evnt.HIface * currentHeight;
        double ix = evnt.XIface * currentWidth - iw / 2;
        double iy = evnt.YIface * currentHeight - ih / 2;

        var nr = new Rect(ix, iy, iw, ih);
        var brush = new Pen(StyleDictionary.OrangeBrush, 2);

        drawingContext.DrawRectangle(null, brush, nr);
    }


    private void DrawTrackAlertEventIfNeed()
    {
        // Iterating backwards lets RemoveAt drop expired entries without shifting entries that
        // have not been visited yet.
        for (var idx = _eventsToDisplay.Count - 1; idx >= 0; --idx)
        {
            AlertEntry pool = _eventsToDisplay[idx];
            if (pool.IsExpired)
            {
                _eventsToDisplay.RemoveAt(idx);
            }
            else
            {
                DrawAlertEvent(pool.Event);
            }
        }
    }

    private void DrawAlertSettingZoneIfNeed()
    {
        // Zones are drawn thin and dashed here; DrawAlertEvent redraws the one that fired in bold.
        if (_alerts == null)
            return;
        if (!ShowZonesMenu.IsChecked)
            return;
        foreach (AlertSettings a in _alerts)
        {
            DrawAlertSettings(a, false);
        }
    }

    /// <summary>
    /// Runs on a thread-pool thread. The timestamp and the in-flight flag are reset under the lock
    /// before the reply is checked, so an empty reply still allows a retry after the timeout. An
    /// exception resets them as well after logging.
    /// </summary>
    void SendGetChannelSettingsCommand(object chanelParam)
    {
        try
        {
            // The state object is always the SettingsRequest built in CheckSettings.
            var param = (SettingsRequest)(chanelParam);
            var responce = clientToolSet.SendChannelsCommand(new Guid("86C4DA90-11F3-4EF6-9420-8EAEB1D565A0"), param.channelIds,
                param.commandPayload);
            lock (_syncRoot)
            {
                _prevTryGetSettingsTime = DateTime.Now;
                commandSending = false;
                if (responce == null || responce.Count == 0)
                    return;
                var one = responce[param.targetChannelId];
                if (one == null)
                    return;
                var cs = (ChannelSettings)one;
                // Setting _needSendCommand makes the next CheckSettings call return true, and
                // ProcessEvent then fixes _sourceChannelId.
                _alerts = cs.Alerts;
                _needSendCommand = true;
            }
        }
        catch (Exception ex)
        {
            Logger.LogOldException(ex, "TrackerVisualizator -> SendCommandGetChannelSettings");
            lock (_syncRoot)
            {
                _prevTryGetSettingsTime = DateTime.Now;
                commandSending = false;
            }
        }
    }


    /// <summary>
    /// Returns true only once, on the first call after a settings reply has been stored; otherwise
    /// it may queue a background request and returns false. A new request is queued only when none
    /// is pending and at least NextTryGetCommandTimeout (5 s) has passed since the last attempt
    /// ended.
    /// </summary>
    bool CheckSettings(Guid channelId)
    {
        bool comandSending;
        bool needSend;
        DateTime prevTryGetSettingsTime;
        // The three flags are copied under one lock, and the decisions below use the copies.
        lock (_syncRoot)
        {
            comandSending = commandSending;
            needSend = _needSendCommand;
            prevTryGetSettingsTime = _prevTryGetSettingsTime;
        }
        if (comandSending)
            return false;


        if (needSend)
        {
            // Clearing the flag makes the true result happen only once per stored reply.
            lock (_syncRoot)
            {
                _needSendCommand = false;
            }
            return true;
        }


        // Example: if the last attempt ended at time t, a new request can be queued from t + 5 s.
        if (DateTime.Now < prevTryGetSettingsTime + NextTryGetCommandTimeout)
            return false;


        var chanlesFilter = new List<Guid> { channelId };
        var com = new Command(CommandType.GetChannelSetting);
        // The channel id is passed twice: once as the command's channel filter and once as the key
        // for reading the reply.
        var cd = new SettingsRequest(chanlesFilter, com, channelId);

        // The flag is raised before queueing so that a second event cannot queue a duplicate
        // request.
        lock (_syncRoot)
        {
            commandSending = true;
        }
        bool qweue =
            ThreadPool.QueueUserWorkItem(SendGetChannelSettingsCommand, cd);
        // commandSending is set before queueing and cleared if queueing failed, so the next event
        // tries again.
        if (!qweue)
            lock (_syncRoot)
            {
                commandSending = false;
            }
        return false;
    }

    /// <summary>
    /// Bundles the three request values because QueueUserWorkItem passes a single state object.
    /// </summary>
    public class SettingsRequest
    {
        public readonly List<Guid> channelIds;
        public readonly object commandPayload;
        public readonly Guid targetChannelId;

        public SettingsRequest(List<Guid> _chanFilter, object _com, Guid channelId)
        {
            channelIds = _chanFilter;
            commandPayload = _com;
            targetChannelId = channelId;
        }
    }


    public override void ProcessEvent(Guid channelId, RawEvent chEv,
                                       bool isAlarm)
    {
        if (channelId == Guid.Empty)
            return;
        if (_sourceChannelId == Guid.Empty)
        {
            // Settings are requested for the first non-empty channel seen. That channel becomes
            // the source only after a reply has been stored.
            if (CheckSettings(channelId))
            {
                _sourceChannelId = channelId;
            }
        }



        if (chEv is NewFrameProcessedEvent)
        {
            var frame = (NewFrameProcessedEvent)chEv;
            // Begin and end events bracket one frame. Zones and lasting alerts are drawn first,
            // then resolve events add rectangles, then tracks are drawn on top at the end.
            if (frame.Begin)
            {
                // A context left open by a frame that never ended is closed first, so only one is
                // open at a time.
                if (drawingContext != null)
                {
                    drawingContext.Close();
                    drawingContext = null;
                }
                // очищается канвас
                drawingContext = _visual.RenderOpen();
                DrawAlertSettingZoneIfNeed();
                DrawTrackAlertEventIfNeed();
            }
            else
            {
                // An end event without an open context is ignored, and stale tracks are pruned
                // only on a completed frame.
                if (drawingContext != null)
                {
                    DrawTracks();
                    CheckOldTracks(tracks);
                    drawingContext.Close();
                    drawingContext = null;
                }
            }
        }
        else if (chEv is TrackResolveEvent)
        {
            DrawTrackResolveEvent((TrackResolveEvent)chEv);
        }
        else if (chEv is SmoothTrackEvent)
        {
            DrawSmoothTrackEvent((SmoothTrackEvent)chEv);
        }
        else if (chEv is TrackAlertEvent)
        {
            var te = (TrackAlertEvent)chEv;
            // Only these two alert types are kept for repeated drawing; every other alert is drawn
            // just once below.
            if (te.AlertType == AlertType.MoveOutZone || te.AlertType == AlertType.AppearanceInZone)
            {
                _eventsToDisplay.Add(new AlertEntry(te));
            }

            bool frameBegin = false;
            // An alert outside a frame gets its own context, which the finally block closes even
            // if drawing throws. It also sets the source channel directly.
            if (drawingContext == null)
            {
                _sourceChannelId = channelId;
                drawingContext = _visual.RenderOpen();
                frameBegin = true;
            }
            try
            {
                DrawAlertEvent((TrackAlertEvent)chEv);
            }
            finally
            {
                if (frameBegin)
                {
                    drawingContext.Close();
                    drawingContext = null;
                }
            }
        }
        else if (chEv is TrackAlertZonesUpdateEvent)
        {
            var e = chEv as TrackAlertZonesUpdateEvent;
            // Replaces the drawn zones from the next frame begin onward.
            this._alerts = e.Settings;
        }
    }

    static Color GetColor(Guid id)
    {
        // The first four bytes of the Guid, read as an int, give the RGB values. Alpha is fixed at
        // 150, so rectangles and lines stay partly transparent.
        byte[] b = id.ToByteArray();
        int idc = BitConverter.ToInt32(b, 0);

        var c = System.Drawing.Color.FromArgb(idc);

        return Color.FromArgb(150, c.R, c.G, c.B);
    }

    protected override void ApplyDefaultSettings()
    {
        // The handlers are called directly so that visualizeParam matches the menu states.
        ShowTracksMenu.IsChecked = true;
        ShowZonesMenu.IsChecked = true;
        ShowSmallRectsMenu.IsChecked = true;
        OnShowTracksChanged(null);
        OnShowZonesChanged(null);
        OnShowSmallRectsChanged(null);
    }

    #region helpClasses

    /// <summary>
    /// Waiting time between settings request attempts, counted from when the last attempt ended.
    /// </summary>
    private static readonly TimeSpan NextTryGetCommandTimeout = TimeSpan.FromSeconds(5);
    /// <summary>
    /// Upper limit on track points joined per track; DrawTracks draws one fewer segment than this.
    /// </summary>
    private static readonly int MaxTrackPointsCount = 10;
    private static readonly TimeSpan OldTrackTimeout = new TimeSpan(0, 1, 0);

    /// <summary>
    /// Keeps an alert event with its creation time so it can be redrawn each frame for two seconds.
    /// </summary>
    private class AlertEntry
    {
        private static readonly TimeSpan ExistsEventTimeout = new TimeSpan(0, 0, 2);

        private readonly DateTime _timeStart;
        private readonly TrackAlertEvent _tae;

        public AlertEntry(TrackAlertEvent evnt)
        {
            _timeStart = DateTime.Now;
            _tae = evnt;
        }

        public bool IsExpired
        {
            get
            {
                // The lifetime counts from construction, not from the event's own timestamp.
                return DateTime.Now - _timeStart > ExistsEventTimeout;
            }
        }

        public TrackAlertEvent Event { get { return _tae; } }
    }
    #endregion
}
