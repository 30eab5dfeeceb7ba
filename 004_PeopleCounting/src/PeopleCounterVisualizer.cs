/*
 * Draws a people-counting overlay on a video channel: the counting lines with direction arrows,
 * running entry and exit totals, recent track polylines and, in debug mode, a low frame rate
 * warning. The host feeds every channel event through ProcessEvent. A frame-begin event opens a
 * DrawingContext on the shared DrawingVisual and draws the lines. A frame-end event draws the
 * counters and queued tracks, then closes the context. Settings replies and counter baselines come
 * from thread-pool work items (channel commands to the analyst and archive searches) that store
 * results in fields under _syncObject, and the next frame reads them. When a reset period is
 * configured, the counters show totals since the latest period boundary, rebuilt from archived
 * events whenever a boundary passes or the user confirms a new zero time.
 */
using Gardalor;
using Gardalor.Analysis.TrackerNS;
using Gardalor.Archiving;
using Gardalor.Config;
using Gardalor.GUI;
using Gardalor.RealTimeFrameProviding;
using Alrelin.ZalraRo;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Windows.Controls;
using System.Windows.Media;
using PeopleCounting.Common;
using GUI.Analysis;
using GUISDK.Themes;
using Gardalor.Analysis;
using System.Windows;

internal partial class PeopleCounterVisualizer : Gardalor.GUI.PluginVisualiser {
    /// <summary>
    /// Plugin identifier that Initialize uses to fetch this plugin's settings for the channel;
    /// IsChannelUsePeopleCountingFpsDependent builds the same value locally for its config lookup.
    /// </summary>
    private static readonly Guid TrackerPluginMetaInfo_PluginId_1_0_0
        = new Guid("3FD6A594-8795-44F9-B1E1-8D53112E518C");

    private static readonly string Strings_Tracker_Visualisator_Enter = Localization.Strings.Tracker.Visualisator.Enter;
    private static readonly string Strings_Tracker_Visualisator_Exit = Localization.Strings.Tracker.Visualisator.Exit;
    /// <summary>
    /// Minimum gap between settings requests in CheckSettings, measured from the time stored in
    /// _lastDateTimeChannelSettings by the reply handlers.
    /// </summary>
    private static readonly TimeSpan CountingResetTimerInterval = TimeSpan.FromSeconds(5);

    /// <summary>
    /// Slot numbers passed to _drawHelper; each label has its own slot so it can be redrawn or
    /// cleared alone, as when hiding the line clears only DirectionLabelSlot.
    /// </summary>
    private const int InLabelSlot = 0;
    private const int OutLabelSlot = 1;
    private const int InValueSlot = 2;
    private const int OutValueSlot = 3;
    private const int FpsWarningSlot = 4;
    private const int DirectionLabelSlot = 5;
    private const int NoteSlot = 6;

    private IPluginToolSet _pluginToolSet;
    /// <summary>
    /// Counting lines to draw, replaced whole by a channel settings reply or a
    /// TrackAlertZonesUpdateEvent; while null, DrawAlertLines draws nothing.
    /// </summary>
    private List<AlertSettings> _alerts = null;
    /// <summary>
    /// Guards the counters, the pending and ready flags, the settings timestamp and the settings
    /// fields that thread-pool handlers write while the drawing code reads them.
    /// </summary>
    private readonly object _syncObject = new object();
    /// <summary>
    /// Starts at MinValue so the first CheckSettings call is not held back by the five-second
    /// interval.
    /// </summary>
    private DateTime _lastDateTimeChannelSettings = DateTime.MinValue;
    /// <summary>
    /// Channel whose counters are shown; stays empty until CheckSettings reports a settings reply,
    /// and SetNewZeroTime changes nothing while it is empty.
    /// </summary>
    private Guid _showChannelId = Guid.Empty;
    private IArchiveEventsReader _archiveEventsReader;

    private readonly DrawingVisual _visual = new DrawingVisual();
    private readonly List<DrawingRawEvent> _drawingEvents = new List<DrawingRawEvent>();
    private readonly TimeZoneInfo _localTimeZone = TimeZoneInfo.Local;
    private readonly ScaleHelper _scaleHelper = new ScaleHelper();

    private MenuAction _menuActionShowLinePc;
    private MenuAction _menuActionShowTracksPc;
    PeopleCounterVisualizerParams _visualizeParams;
    /// <summary>
    /// False until the first PeopleCountingEvent seeds the counters; after that, counting events
    /// are only checked for a period rollover.
    /// </summary>
    private bool _peopleCountingFromTrack;
    /// <summary>
    /// Start of the current counting period in local time; converted to UTC wherever it is compared
    /// with event times or used as an archive search bound.
    /// </summary>
    private DateTime _zeroCountingTime = DateTime.MinValue;
    private CntResetPeriod _countingPeriod = new CntResetPeriod(CntResetPeriodType.None);
    private ZeroTimeSetterPCControl _zeroTimeSetter;
    /// <summary>
    /// Non-null only between a frame-begin and a frame-end event; every drawing method returns
    /// early when it is null.
    /// </summary>
    private DrawingContext _drawingContext;
    /// <summary>
    /// Counters-ready flag: while false, DrawCounters shows "-" in place of numbers. It is set when
    /// a baseline search ends or when the first counting event supplies totals directly.
    /// </summary>
    private bool _getGeneralSettings = false;
    /// <summary>
    /// True while a settings request is queued; CheckSettings sends nothing more until a reply
    /// handler clears it.
    /// </summary>
    private bool _getChannelSettings = false;
    /// <summary>
    /// Set by a reply handler once it has applied settings; CheckSettings consumes it and returns
    /// true once.
    /// </summary>
    private bool _isDrawEventInThisChanel;
    private double _currentFps = 10;
    private bool _isFpsCritical = false;
    /// <summary>
    /// Displayed totals: replaced by archive searches or the first counting event, and increased by
    /// real-time events.
    /// </summary>
    private long _newInCounter;
    private long _newOutCounter;
    private RotatedLabelOverlay _drawHelper;
    private PeopleCountingVariant _pcVariant;
    private bool _fpsDependent;

    public PeopleCounterVisualizer(Guid id) : base(id) {
    }

    public override void ClearVisual() {
        // Opening and closing a render context without drawing replaces the visual's content with
        // nothing.
        _visual.RenderOpen().Close();
    }
    private void _menuActionShowLinePcHandler(object sender) {
        // The direction label lives in an overlay slot, not in the DrawingVisual, so it must be
        // cleared explicitly; the line itself is skipped by DrawAlertLines on the next frame.
        if (_menuActionShowLinePc.IsChecked == false)
            _drawHelper.ClearPanel(DirectionLabelSlot);
        _visualizeParams.IsDrawPc = _menuActionShowLinePc.IsChecked;
    }
    private void _menuActionShowTracksPcHandler(object sender) {
        _visualizeParams.IsDrawPcTracks = _menuActionShowTracksPc.IsChecked;
    }
    private void CreateMenuActions() {
        // Keeps repeated calls from building and registering a second menu.
        if (_menuActionShowLinePc != null)
            return;

        _menuActionShowLinePc = new MenuAction(null) {
            IsCheckable = true,
            Header = Localization.Strings.Tracker.Visualisator.ShowIntersectionLinePC,
            IsChecked = _visualizeParams.IsDrawPc,
            Command = new RelayCommand(_menuActionShowLinePcHandler)
        };

        _menuActionShowTracksPc = new MenuAction(null) {
            IsCheckable = true,
            Header = Localization.Strings.Tracker.Visualisator.ShowTracksPC,
            IsChecked = _visualizeParams.IsDrawPcTracks,
            Command = new RelayCommand(_menuActionShowTracksPcHandler)
        };

        var menuAction = new MenuAction(3,
                                            int.MaxValue - 1,
                                            null) {
            Header = Localization.Strings.Tracker.Visualisator.PeopleCounting,
            IsPlugin = true
        };

        menuAction.Items.Add(_menuActionShowLinePc);

        // The tracks toggle is offered only when the channel does not use the fps-dependent
        // counting method.
        if (!_fpsDependent)
            menuAction.Items.Add(_menuActionShowTracksPc);

        RegisterPluginMenuAction(menuAction);
    }
    private void CloseZeroTimeSetter() {
        if (_zeroTimeSetter == null)
            return;

        _zeroTimeSetter.Close();
        // Detaches the handler so it does not run again for this dialog; the field still refers to
        // it.
        _zeroTimeSetter.Closed -= ZeroTimeSetter_Closed;
    }
    private void ZeroTimeSetter_Closed(object sender, EventArgs e) {
        // DialogResult is true only when the user confirmed. The chosen time is not stored as is:
        // SetNewZeroTime moves the current zero time by whole periods toward it. The counters are
        // then rebuilt up to now with no end event, so the search looks one up.
        if (_zeroTimeSetter != null && _zeroTimeSetter.DialogResult == true) {
            var dateTime = _zeroTimeSetter.GetTime();
            var period = _zeroTimeSetter.GetPeriod();
            SetNewZeroTime(dateTime, period, _showChannelId);
            SetStartCountersAsync(DateTime.Now.ToUniversalTime());
        }

        CloseZeroTimeSetter();
    }
    /// <summary>
    /// Runs on a thread-pool thread. Finds a baseline counting event near StartTime, then sets the
    /// counters to an end event's totals minus the baseline's totals.
    /// </summary>
    private void FindZeroTimeCountersHandler(object state) {
        try {
            var data = (CounterSearchRequest)state;
            // First pass uses StartTime as the lower bound; GetCorrectResult picks the usable
            // result or returns null.
            var found = _archiveEventsReader.FindSpecialEvents(new SpecialEventsSearchParams(
                data.ChannelIds.ToSelectedItemsStrict(),
                PeopleCountingResultHelper.PeopleCountingEventGuid,
                SelectedItems<EventCategories>.CreateAll(),
                data.StartTime,
                null,
                searchInStartTime: true,
                limit: 0,
                skip: 1,
                locale: null,
                options: null));

            PeopleCountingEvent nearestEvent = PeopleCountingResultHelper.GetCorrectResult(found);
            // Second pass uses StartTime as the upper bound. If both passes find nothing, the
            // counters are left unchanged but marked ready, so their current values appear.
            if (nearestEvent == null) {
                found = _archiveEventsReader.FindSpecialEvents(new SpecialEventsSearchParams(
                    data.ChannelIds.ToSelectedItemsStrict(),
                    PeopleCountingResultHelper.PeopleCountingEventGuid,
                    SelectedItems<EventCategories>.CreateAll(),
                    null,
                    data.StartTime,
                    searchInStartTime: false,
                    limit: 0,
                    skip: 1,
                    locale: null,
                    options: null));

                nearestEvent = PeopleCountingResultHelper.GetCorrectResult(found);
                if (nearestEvent == null) {
                    lock (_syncObject) {
                        _getGeneralSettings = true;
                    }
                    return;
                }
            }

            // Both counts nonzero means the caller supplied the end event's totals. Example: end
            // totals of 120 in and 95 out against a baseline of 100 and 90 give counters of 20 and
            // 5. If either count is zero, the end event is searched for between StartTime and
            // EndTime.
            if (data.StartInCount != 0 && data.StartOutCount != 0) {
                lock (_syncObject) {
                    _newInCounter = data.StartInCount - nearestEvent.InCount;
                    _newOutCounter = data.StartOutCount - nearestEvent.OutCount;
                }
            } else {
                found = _archiveEventsReader.FindSpecialEvents(new SpecialEventsSearchParams(
                    data.ChannelIds.ToSelectedItemsStrict(),
                    PeopleCountingResultHelper.PeopleCountingEventGuid,
                    SelectedItems<EventCategories>.CreateAll(),
                    data.StartTime,
                    data.EndTime,
                    searchInStartTime: false,
                    limit: 0,
                    skip: 1,
                    locale: null,
                    options: null));

                PeopleCountingEvent endEvent = PeopleCountingResultHelper.GetCorrectResult(found);
                lock (_syncObject) {
                    // With no end event in the range, the period has no counts yet, so both
                    // counters restart at zero.
                    if (endEvent == null) {
                        _newInCounter = 0;
                        _newOutCounter = 0;
                    } else {
                        long inCounterPeriod = endEvent.InCount - nearestEvent.InCount;
                        long outCounterPeriod = endEvent.OutCount - nearestEvent.OutCount;
                        _newInCounter = inCounterPeriod;
                        _newOutCounter = outCounterPeriod;
                    }
                }
            }

            // Marks the counters ready once the new values are stored.
            lock (_syncObject) {
                _getGeneralSettings = true;
            }
        } catch (Exception e) {
            ErrorLogger.LogException(e, "PeopleCounterVisualizator -> FindZeroTimeCountersHandler");
        }
    }
    /// <summary>
    /// Moves the zero time by whole periods from its current value to the boundary at or before t.
    /// Example: zero at 00:00 UTC, period 24 h, t two days and ten hours later: 58 h over 24 h
    /// floors to 2, so the new zero is 48 h on, 00:00 of t's day. The step is added as whole hours
    /// after the int cast. A t later than now is clamped first.
    /// </summary>
    private void SetNewZeroTime(DateTime t, CntResetPeriod period, Guid chId) {
        if (t > DateTime.Now.ToUniversalTime())
            t = DateTime.Now.ToUniversalTime();

        if (chId == Guid.Empty)
            return;

        DateTime dt = TimeZoneInfo.ConvertTimeToUtc(_zeroCountingTime, _localTimeZone);

        TimeSpan timeDiff = t - dt;
        int nDivider = (int)Math.Floor(timeDiff.TotalSeconds / period.Period.TotalSeconds);
        DateTime dtWithPeriodDiff = dt + new TimeSpan((int)(nDivider * period.Period.TotalHours), 0, 0);

        _zeroCountingTime = TimeZoneInfo.ConvertTimeFromUtc(dtWithPeriodDiff, _localTimeZone);
        // The period is replaced only after the new zero time has been computed with it.
        _countingPeriod = period;
    }
    /// <summary>
    /// Queues an archive search from the current zero time, in UTC, to endSearchTime. Without
    /// endEvent, both start counts are zero, which makes the handler look up the end event itself.
    /// Call it after SetNewZeroTime so the search starts at the new boundary.
    /// </summary>
    private void SetStartCountersAsync(DateTime endSearchTime, PeopleCountingEvent endEvent = null) {
        List<Guid> ids = new List<Guid>() { _showChannelId };
        DateTime startSearchTime = TimeZoneInfo.ConvertTimeToUtc(_zeroCountingTime, _localTimeZone);
        long endIn = endEvent != null ? endEvent.InCount : 0;
        long endOut = endEvent != null ? endEvent.OutCount : 0;

        var state = new CounterSearchRequest(ids, startSearchTime, endSearchTime, endIn, endOut);
        ThreadPool.QueueUserWorkItem(new WaitCallback(FindZeroTimeCountersHandler), state);
    }
    public override DrawingVisual Drawing() => _visual;
    public override void Initialize(Guid id, IPluginToolSet pluginToolSet, IPluginVisualizerSet visualSet) {
        base.Initialize(id, pluginToolSet, visualSet);

        // The params object is created only when the set has none yet; the menu handlers write
        // their toggles into it.
        var visualizeParams = visualSet.VisualizeParams;
        if (visualizeParams.ParamsRef == null)
            visualizeParams.ParamsRef = PeopleCounterVisualizerParams.Create();
        _visualizeParams = (PeopleCounterVisualizerParams)visualizeParams.ParamsRef;

        _fpsDependent = IsChannelUsePeopleCountingFpsDependent(id);
        PluginSettings pluginSettings = pluginToolSet.GetPluginSettings(id, TrackerPluginMetaInfo_PluginId_1_0_0);
        ChannelSettings channelSettings = (ChannelSettings)pluginSettings.channelSpecificSettings;
        // The first alert's variant decides which rows DrawCounters shows; All is used when the
        // channel has no settings.
        _pcVariant = (channelSettings != null) ? channelSettings.Alerts[0].PCVariant : PeopleCountingVariant.All;

        // The menu reads _visualizeParams and _fpsDependent, so it is built after both are set.
        CreateMenuActions();
        _pluginToolSet = pluginToolSet;
        _archiveEventsReader = pluginToolSet.GetArchiveReader();
        var settings = (GeneralSettings)pluginSettings.generalSettings;
        if (settings != null) {
            _countingPeriod = settings.CountingPeriod;
            // A stored zero time is taken only when a reset period is configured; otherwise it
            // stays MinValue.
            if (_countingPeriod.RPType != CntResetPeriodType.None)
                _zeroCountingTime = settings.ZeroCountingTime;
        }

        DrawPanel.AddVisual(_visual);

        // The overlay gets one slot per TextPosition value, and the slot constants are passed to
        // it as slot numbers.
        List<int> listInt = Enum.GetValues(typeof(TextPosition)).Cast<int>().ToList();
        _drawHelper = new RotatedLabelOverlay(this.ControlsContrainer, listInt, this.DrawPanel);
    }
    /// <summary>
    /// Converts a blob's library coordinates into panel pixels for the given panel size.
    /// </summary>
    private static Point GetNormPoint(BlobEx blob, double width, double height) {
        Point p = new Point {
            X = EventAlertCrdConvertor.ConvertLibToIfaceCrd(blob.Blob.x, width),
            Y = EventAlertCrdConvertor.ConvertLibToIfaceCrd(blob.Blob.y, height)
        };
        return p;
    }
    private void DrawLine(BlobEx b1, BlobEx b2, double width, double height, Pen pen) {
        Point p1 = GetNormPoint(b1, width, height);
        Point p2 = GetNormPoint(b2, width, height);
        _drawingContext.DrawLine(pen, p1, p2);
    }
    /// <summary>
    /// Alert points are fractions of the panel size; for example, (0.5, 0.25) on a 640 by 480 panel
    /// becomes (320, 120).
    /// </summary>
    private static Point TransformToVisual(Point p, double w, double h) {
        Point transPoint = new Point{
            X = p.X * w,
            Y = p.Y * h
        };

        return transPoint;
    }
    /// <summary>
    /// bold picks an orange pen of width 4, otherwise a light pen of width 2; solid false adds
    /// dashes. Both non-bold branches pick the same brush, so only the dash differs.
    /// </summary>
    private static Pen GetPen(bool bold, bool solid) {
        Brush color;
        if (bold) color = StyleDictionary.OrangeBrush;
        else if (solid) color = StyleDictionary.LightBrush;
        else color = StyleDictionary.LightBrush;

        Pen penSolid = (bold) ? new Pen(color, 4) : new Pen(color, 2);

        if (!solid) {
            penSolid.DashStyle = DashStyles.Dash;
        }

        return penSolid;
    }
    /// <summary>
    /// Each segment is drawn twice, solid and then dashed on top with the same brush and width.
    /// GetArrowCrd derives three arrow segments from the line ends, mirrored when the alert counts
    /// outward.
    /// </summary>
    private void DrawLineAlert(AlertSettings tae, bool bold) {
        Pen pen1 = GetPen(bold, true);
        Pen pen2 = GetPen(bold, false);
        double width = this.DrawPanel.PanelWidth;
        double height = this.DrawPanel.PanelHeight;
        Point p1 = TransformToVisual(tae.Points[0], width, height);
        Point p2 = TransformToVisual(tae.Points[1], width, height);
        _drawingContext.DrawLine(pen1, p1, p2);
        _drawingContext.DrawLine(pen2, p1, p2);

        Point q1 = default(Point);
        Point q2 = default(Point);
        Point q3 = default(Point);
        Point q4 = default(Point);
        Point q5 = default(Point);
        Point q6 = default(Point);
        DrawArrowHelper.GetArrowCrd(tae.Direction_PeopleCounting == Direction.Out, p1.X, p1.Y, p2.X, p2.Y, ref q1, ref q2, ref q3, ref q4, ref q5, ref q6);
        _drawingContext.DrawLine(pen1, q1, q2);
        _drawingContext.DrawLine(pen1, q3, q4);
        _drawingContext.DrawLine(pen1, q5, q6);
        _drawingContext.DrawLine(pen2, q1, q2);
        _drawingContext.DrawLine(pen2, q3, q4);
        _drawingContext.DrawLine(pen2, q5, q6);

        // Arrow points are rotated into container coordinates because the label is placed on the
        // overlay, not on the visual.
        var textPoint = RotatedLabelOverlay.RotatePoint(q1, this.DrawPanel, this.ControlsContrainer);
        var messagePoint = RotatedLabelOverlay.RotatePoint(q2, this.DrawPanel, this.ControlsContrainer);

        // Text runs right to left when the arrow's first point lies right of its second. With font
        // size 20 and q1 below q2, the label is raised 24; if q1 is also to the right, it moves a
        // further 3 left and 3 up; otherwise it is raised 4.
        FlowDirection direction = (textPoint.X > messagePoint.X) ? FlowDirection.RightToLeft : FlowDirection.LeftToRight;
        Point position = messagePoint;
        double fontSize = _scaleHelper.TransformToDraw(this.ControlsContrainer.ActualWidth);
        if (textPoint.Y > messagePoint.Y) {
            position.Y -= fontSize * 1.2;
            if (textPoint.X > messagePoint.X) {
                position.X -= fontSize * 0.15;
                position.Y -= fontSize * 0.15;
            }
        } else {
            position.Y -= fontSize * 0.2;
        }

        FormattedText text = new FormattedText(Strings_Tracker_Visualisator_Enter, Localization.LocalizationManager.Instance.CurrentLanguage, direction, new Typeface(StyleDictionary.RegularFontFamily.Source), fontSize, StyleDictionary.OrangeBrush);
        // The label appears only when the scaled font size suits the current container width;
        // otherwise its slot is cleared.
        if (_scaleHelper.IsFontSizeCorrect(this.ControlsContrainer.ActualWidth))
            _drawHelper.DrawLabel(text, position, DirectionLabelSlot);
        else
            _drawHelper.ClearPanel(DirectionLabelSlot);
    }
    /// <summary>
    /// Draws nothing while alerts are unknown, the line toggle is off or no frame is open; every
    /// alert is drawn bold.
    /// </summary>
    private void DrawAlertLines() {
        if (_alerts == null)
            return;

        if (_menuActionShowLinePc.IsChecked == false)
            return;

        if (_drawingContext == null)
            return;

        foreach (AlertSettings tae in _alerts) {
            DrawLineAlert(tae, true);
        }
    }
    private void DrawCounters() {
        if (_drawingContext == null)
            return;

        string inCount;
        string outCount;
        string strCounterNone = "";
        // Copied under the lock so a background search cannot change one counter between the two
        // reads.
        lock (_syncObject) {
            if (_getGeneralSettings) {
                inCount = _newInCounter.ToString(System.Globalization.CultureInfo.InvariantCulture);
                outCount = _newOutCounter.ToString(System.Globalization.CultureInfo.InvariantCulture);
            } else {
                inCount = "-";
                outCount = "-";
                strCounterNone = "";
            }
        }

        double fontSize = _scaleHelper.TransformToDraw(ControlsContrainer.ActualWidth);
        Typeface textType = new Typeface(StyleDictionary.RegularFontFamily.Source);
        FormattedText peopleIn = new FormattedText(Strings_Tracker_Visualisator_Enter, Localization.LocalizationManager.Instance.CurrentLanguage, FlowDirection.LeftToRight, textType, fontSize, StyleDictionary.OrangeBrush);
        FormattedText peopleOut = new FormattedText(Strings_Tracker_Visualisator_Exit, Localization.LocalizationManager.Instance.CurrentLanguage, FlowDirection.LeftToRight, textType, fontSize, StyleDictionary.OrangeBrush);
        FormattedText inNumber = new FormattedText(inCount, Localization.LocalizationManager.Instance.CurrentLanguage, FlowDirection.LeftToRight, textType, fontSize, StyleDictionary.OrangeBrush);
        FormattedText outNumber = new FormattedText(outCount, Localization.LocalizationManager.Instance.CurrentLanguage, FlowDirection.LeftToRight, textType, fontSize, StyleDictionary.OrangeBrush);
        FormattedText counterNoneText = new FormattedText(strCounterNone, Localization.LocalizationManager.Instance.CurrentLanguage, FlowDirection.LeftToRight, textType, fontSize, StyleDictionary.OrangeBrush);

        // Rows are anchored to the right edge. Example: width 800 and font size 20 put labels at x
        // 640 and values at x 720, the entry row at y 34 and the exit row at y 58. With OutOnly,
        // the exit row takes y 34.
        if (_scaleHelper.IsFontSizeCorrect(this.ControlsContrainer.ActualWidth)) {
            double y = fontSize * 1.7;
            if (_pcVariant == PeopleCountingVariant.InOnly || _pcVariant == PeopleCountingVariant.All) {
                _drawHelper.DrawLabel(peopleIn, new Point(ControlsContrainer.ActualWidth - fontSize * 8, y), InLabelSlot);
                _drawHelper.DrawLabel(inNumber, new Point(ControlsContrainer.ActualWidth - fontSize * 4, y), InValueSlot);
                y += fontSize * 1.2;
            }
            if (_pcVariant == PeopleCountingVariant.OutOnly || _pcVariant == PeopleCountingVariant.All) {
                _drawHelper.DrawLabel(peopleOut, new Point(ControlsContrainer.ActualWidth - fontSize * 8, y), OutLabelSlot);
                _drawHelper.DrawLabel(outNumber, new Point(ControlsContrainer.ActualWidth - fontSize * 4, y), OutValueSlot);
            }

            _drawHelper.DrawLabel(counterNoneText, new Point(ControlsContrainer.ActualWidth - fontSize * 8, fontSize * 4.1), NoteSlot);
        } else {
            // At unsuitable sizes, every counter slot is cleared; the direction label is handled
            // in DrawLineAlert.
            _drawHelper.ClearPanel(InLabelSlot);
            _drawHelper.ClearPanel(OutLabelSlot);
            _drawHelper.ClearPanel(InValueSlot);
            _drawHelper.ClearPanel(OutValueSlot);
            _drawHelper.ClearPanel(NoteSlot);
        }
    }
    /// <summary>
    /// Runs on a thread-pool thread and asks the analyst for channel settings, using only the first
    /// value of the reply. The timestamp and pending flag are reset before the checks, so an empty
    /// reply still ends the request and restarts the five-second wait.
    /// </summary>
    private void ChannelSettingsReceivedHandler(object state) {
        ChannelCommands.ChannelCommandArgs stateParams = (ChannelCommands.ChannelCommandArgs)state;
        var channelsInfo = _pluginToolSet.SendChannelsCommand(typeof(PeopleCountingAnalyst).GUID, stateParams.channelIds, (object)stateParams.command);
        lock (_syncObject) {
            _lastDateTimeChannelSettings = DateTime.Now;
            _getChannelSettings = false;

            if (channelsInfo == null || channelsInfo.Count == 0)
                return;

            object channelInfo = null;
            foreach (KeyValuePair<Guid, object> pair in channelsInfo) {
                channelInfo = pair.Value;
                break;
            }

            if (channelInfo == null)
                return;

            _lastDateTimeChannelSettings = DateTime.Now;
            var param = (ChannelSettings)channelInfo;
            _alerts = param.Alerts;
            // Tells CheckSettings that a reply has been applied.
            _isDrawEventInThisChanel = true;
        }
    }
    /// <summary>
    /// Follows the same flow as the channel handler, but the reply carries the counting period and
    /// zero time.
    /// </summary>
    private void GeneralSettingsReceivedHandler(object state) {
        ChannelCommands.ChannelCommandArgs stateParams = (ChannelCommands.ChannelCommandArgs)state;
        var channelsInfo = _pluginToolSet.SendChannelsCommand(typeof(PeopleCountingAnalyst).GUID, stateParams.channelIds, (object)stateParams.command);
        lock (_syncObject) {
            _lastDateTimeChannelSettings = DateTime.Now;
            _getChannelSettings = false;

            if (channelsInfo == null || channelsInfo.Count == 0)
                return;

            object channelInfo = null;
            foreach (KeyValuePair<Guid, object> pair in channelsInfo) {
                channelInfo = pair.Value;
                break;
            }

            if (channelInfo == null)
                return;

            _lastDateTimeChannelSettings = DateTime.Now;
            var param = (GeneralSettings)channelInfo;
            // The zero time is taken from the reply only when the period in the reply is not
            // None. After that check, the period itself is replaced.
            if (param.CountingPeriod.RPType != CntResetPeriodType.None)
                _zeroCountingTime = param.ZeroCountingTime;
            _countingPeriod = param.CountingPeriod;
            _isDrawEventInThisChanel = true;
        }
    }
    /// <summary>
    /// Returns true once after a reply handler applied settings. It returns false while a request
    /// is pending or within five seconds of the last reply; otherwise it queues both requests and
    /// returns false. Example: the first call sends both requests, later calls return false until a
    /// reply lands, and the next call returns true.
    /// </summary>
    private bool CheckSettings(Guid channelId) {
        bool checkTime, checkJob;
        DateTime dt;
        lock (_syncObject) {
            checkTime = _getChannelSettings;
            checkJob = _isDrawEventInThisChanel;
            dt = _lastDateTimeChannelSettings;
        }
        if (checkTime)
            return false;
        else if (checkJob) {
            lock (_syncObject) {
                _isDrawEventInThisChanel = false;
            }
            return true;
        } else if (DateTime.Now < dt + CountingResetTimerInterval)
            return false;

        List<Guid> ids = new List<Guid>() { channelId };
        Command command;
        ChannelCommands.ChannelCommandArgs state;

        command = new Command(CommandType.GetChannelSettings);
        state = new ChannelCommands.ChannelCommandArgs(ids, (object)command, channelId);
        // The pending flag is set only if queueing succeeded. Otherwise the next call retries. The
        // lock is held while queueing, so the handler cannot clear the flag before it is set.
        lock (_syncObject) {
            if (ThreadPool.QueueUserWorkItem(new WaitCallback(ChannelSettingsReceivedHandler), (object)state)) {
                _getChannelSettings = true;
            }
        }

        command = new Command(CommandType.GetGeneralSettings);
        state = new ChannelCommands.ChannelCommandArgs(ids, (object)command, channelId);
        lock (_syncObject) {
            if (ThreadPool.QueueUserWorkItem(new WaitCallback(GeneralSettingsReceivedHandler), (object)state)) {
                _getChannelSettings = true;
            }
        }

        return false;
    }
    /// <summary>
    /// Rollover check: when zero time plus one period lies before t, it advances the zero time and
    /// rebuilds the counters with ev as the end event. Example: zero 00:00, period 24 h, an event
    /// at 00:05 next day moves the zero to 00:00 next day. Returns whether a reset was scheduled.
    /// </summary>
    private bool CheckAndSetZeroTime(DateTime t, PeopleCountingEvent ev) {
        DateTime dt = TimeZoneInfo.ConvertTimeToUtc(_zeroCountingTime, _localTimeZone);
        if (_countingPeriod.RPType != CntResetPeriodType.None && _countingPeriod.Period != new TimeSpan(0) && dt + _countingPeriod.Period < t) {
            SetNewZeroTime(t, _countingPeriod, _showChannelId);
            SetStartCountersAsync(ev.EventTime.ToUniversalTime(), ev);
            return true;
        }

        return false;
    }
    public override void ProcessEvent(Guid channelId, RawEvent chEv, bool isAlarm) {
        if (channelId == Guid.Empty)
            return;

        // Once a channel id is set, CheckSettings is no longer called.
        if (_showChannelId == Guid.Empty && CheckSettings(channelId))
            _showChannelId = channelId;

        if (chEv is NewFrameProcessedEvent) {
            NewFrameProcessedEvent frame = (NewFrameProcessedEvent)chEv;
            // A context left open by a missed frame end is closed first. Lines are drawn at frame
            // begin, so tracks drawn later in the same context appear over them.
            if (frame.Begin) {
                if (_drawingContext != null) {
                    _drawingContext.Close();
                }
                _drawingContext = _visual.RenderOpen();
                DrawAlertLines();
            } else {
                DrawCounters();
                DrawPendingEvents();
                // The low frame rate warning is drawn only in debug mode.
                if (ErrorLogger.IsDebugMode()) {
                    DrawLowFpsWarning(_currentFps);
                }
                if (_drawingContext != null) {
                    _drawingContext.Close();
                    _drawingContext = null;
                }
            }
        } else if (chEv is PeopleCountingEventRealTimeEvent) {
            PeopleCountingEventRealTimeEvent rt = chEv as PeopleCountingEventRealTimeEvent;
            lock (_syncObject) {
                // Real-time events carry increments, which are added to the totals.
                _newInCounter += rt.InCount;
                _newOutCounter += rt.OutCount;
            }
        } else if (chEv is PeopleCountingEvent) {
            PeopleCountingEvent peopleCountEv = (PeopleCountingEvent)chEv;

            // For the first counting event with a reset period, the zero time is snapped and the
            // counters are rebuilt from the archive ending at this event; without a period, the
            // event's totals are shown directly.
            if (!_peopleCountingFromTrack) {
                if (_countingPeriod.RPType != CntResetPeriodType.None && _countingPeriod.Period != new TimeSpan(0)) {
                    SetNewZeroTime(peopleCountEv.EventTime.ToUniversalTime(), _countingPeriod, _showChannelId);
                    SetStartCountersAsync(peopleCountEv.EventTime.ToUniversalTime(), peopleCountEv);
                } else {
                    lock (_syncObject) {
                        _newInCounter = peopleCountEv.InCount;
                        _newOutCounter = peopleCountEv.OutCount;
                        _getGeneralSettings = true;
                    }
                }
                _peopleCountingFromTrack = true;
            } else
                CheckAndSetZeroTime(peopleCountEv.EventTime.ToUniversalTime(), peopleCountEv);
        } else if (chEv is TrackAlertZonesUpdateEvent) {
            TrackAlertZonesUpdateEvent zones = chEv as TrackAlertZonesUpdateEvent;
            _alerts = zones.Settings;
        } else if (chEv is TrackResolveEvent) {
            TrackResolveEvent track = (TrackResolveEvent)chEv;
            // Queued here and drawn, then removed, at the next frame end.
            _drawingEvents.Add(new DrawingRawEvent(track));
        } else if (chEv is PeopleCountingCriticalFpsEvent) {
            PeopleCountingCriticalFpsEvent fpsEvent = (PeopleCountingCriticalFpsEvent)chEv;
            _isFpsCritical = fpsEvent.IsFpsCritical;
            _currentFps = fpsEvent.Fps;
        }
    }
    /// <summary>
    /// Clears the slot when the rate is not critical. The rate is rounded to one decimal, so 7.46
    /// shows as 7.5. The text is limited to 90% of the width and half the height of the visual's
    /// content bounds, and is drawn only when the visual has content and a frame is open.
    /// </summary>
    private void DrawLowFpsWarning(double fps) {
        if (!_isFpsCritical)
            _drawHelper.ClearPanel(FpsWarningSlot);
        else {
            string criticalFpsMessage = Localization.Strings.Tracker.Visualisator.AlarmLowFpsMsg1 + Convert.ToString(Math.Round(fps, 1)) + Localization.Strings.Tracker.Visualisator.AlarmLowFpsMsg2 +
                                        Environment.NewLine + Localization.Strings.Tracker.Visualisator.AlarmLowFpsMsg3;
            FormattedText text = new FormattedText(criticalFpsMessage, System.Globalization.CultureInfo.GetCultureInfo("ru-RU"), FlowDirection.LeftToRight, new Typeface("Calibri Bold"), 20, StyleDictionary.OrangeBrush);

            if (_visual.Drawing != null) {
                Rect r = _visual.ContentBounds;

                double w = 0.9 * r.Width;
                double h = 0.5 * r.Height;
                text.MaxTextWidth = w;
                text.MaxTextHeight = h;

                if (_drawingContext != null)
                    _drawHelper.DrawLabel(text, new Point(10, 54), FpsWarningSlot);
            }
        }
    }
    /// <summary>
    /// Draws a red line of width 2 through the positions of the track's last blob, from the last
    /// entry back to the first; fewer than two positions draws nothing.
    /// </summary>
    private void DrawDebug(TrackResolveEvent ev) {
        if (ev == null)
            return;

        var list = ev.Track.LastBlob.AllObjects;
        if (list == null || list.Count < 2)
            return;

        double width = DrawPanel.PanelWidth;
        double height = DrawPanel.PanelHeight;

        System.Windows.Media.Color colorDbgPc = new System.Windows.Media.Color() {
            B = 0,
            G = 0,
            R = 255,
            A = 255
        };

        System.Windows.Media.Pen penDbgPc = new Pen(new SolidColorBrush(colorDbgPc), 2);
        BlobEx blobCur = list[list.Count - 1];
        for (int i = list.Count - 2; i >= 0; --i) {
            BlobEx blobNew = list[i];
            DrawLine(blobCur, blobNew, width, height, penDbgPc);
            blobCur = blobNew;
        }
    }
    /// <summary>
    /// Runs only while a frame is open and the tracks toggle is on. TrackResolveExEvent is tested
    /// first, and both types lead to DrawDebug.
    /// </summary>
    private void DrawAlertEvent(RawEvent evnt) {
        if (_drawingContext == null)
            return;

        if (_menuActionShowTracksPc.IsChecked == false)
            return;

        TrackResolveExEvent tre = evnt as TrackResolveExEvent;
        if (tre != null) {
            DrawDebug(tre);
            return;
        }

        TrackResolveEvent tr = evnt as TrackResolveEvent;
        if (tr != null) {
            DrawDebug(tr);
            return;
        }
    }
    /// <summary>
    /// Walks from the newest entry to the oldest and removes each one after the attempt, so every
    /// queued track is handled at one frame end whether or not it was drawn.
    /// </summary>
    private void DrawPendingEvents() {
        DrawingRawEvent currentEvent;
        for (int i = _drawingEvents.Count - 1; i >= 0; i--) {
            currentEvent = _drawingEvents[i];
            DrawAlertEvent(currentEvent.Event);
            _drawingEvents.RemoveAt(i);
        }
    }
    /// <summary>
    /// Reads the channel's stored analyst settings from the app config and decodes them. The result
    /// is true only when the first alert uses DynamicTadjikman. A missing channel, a missing or
    /// undecodable buffer, or any exception (which is logged) gives false.
    /// </summary>
    private bool IsChannelUsePeopleCountingFpsDependent(Guid channelId) {
        bool ret = false;

        try {
            ChannelsConfig conf = AppHost.Config.ChannelsConfig;
            Guid GUID_PEOPLE_COUNTING = new Guid("3FD6A594-8795-44F9-B1E1-8D53112E518C");

            foreach (SecChannel secChannel in conf.SecChannels) {
                if (secChannel.Id == channelId) {
                    byte[] buffer;
                    object obj = null;
                    if (secChannel.AnalystsSettings.TryGetValue(GUID_PEOPLE_COUNTING, out buffer) && buffer != null) {
                        obj = SettingsDecoder.BufferToType(buffer);
                    }
                    ChannelSettings channelStngs = obj as ChannelSettings;
                    if (channelStngs != null)
                        ret = channelStngs.Alerts[0].PCMethod == PeopleCountingMethod.DynamicTadjikman;
                    break;
                }
            }
        } catch (Exception ex) {
            ErrorLogger.LogException(ex, "Ошибка при определении, используется ли метод подсчета посетителей на основе оптического потока");
        }

        return ret;
    }
    /// <summary>
    /// Turns the line on and copies both toggles into the params through the handlers. The tracks
    /// toggle is set to checked only for fps-dependent channels; otherwise it keeps its state.
    /// </summary>
    protected override void ApplyDefaults() {
        _menuActionShowLinePc.IsChecked = true;
        _menuActionShowLinePcHandler(null);
        if (_fpsDependent) {
            _menuActionShowTracksPc.IsChecked = true;
        }
        _menuActionShowTracksPcHandler(null);
    }

    /// <summary>
    /// Wraps a queued track event with its creation time; IsExpired reports entries older than two
    /// seconds.
    /// </summary>
    private class DrawingRawEvent {
        private readonly DateTime timeStamp = DateTime.Now;
        private readonly RawEvent tae;

        private static readonly TimeSpan maxEventVisTime = new TimeSpan(0, 0, 2);

        public DrawingRawEvent(RawEvent evnt) {
            this.tae = evnt;
        }

        public bool IsExpired => DateTime.Now - this.timeStamp > maxEventVisTime;

        public RawEvent Event => tae;
    }

    /// <summary>
    /// Work item state for FindZeroTimeCountersHandler: the channels, the UTC search range and the
    /// end event's totals, which are zero when no end event was given.
    /// </summary>
    private class CounterSearchRequest {
        public readonly List<Guid> ChannelIds;
        public readonly DateTime EndTime;
        public readonly DateTime StartTime;
        public long StartInCount;
        public long StartOutCount;

        public CounterSearchRequest(List<Guid> channels, DateTime startTime, DateTime endTime, long inCounter, long outCounter) {
            this.ChannelIds = channels;
            this.EndTime = endTime;
            this.StartInCount = inCounter;
            this.StartOutCount = outCounter;
            this.StartTime = startTime;
        }
    }
}
