/*
 * View model for a heat-map viewer that shows either one whole-period heat map taken from the main
 * channel selection or one heat map per time step taken from a list of labelled selections. Moving
 * the slider sets UpperSliderIndex, which parses step labels into display strings; setting
 * EndTimeSelectedPeriod raises TimeSelectionChanged, RefreshFrameImageOnSliderChange turns that
 * into CurrentTimePeriodIndex, and ShowTimePeriodFrame renders the step. The _isStandartChannels
 * flag records which source was drawn last, and redraws, saves and channel switches read it.
 * Scale, color and opacity changes write into ReportSettings, apply it on a background thread
 * under two locks, then redraw, so ReportSettings must be set first.
 */
using Gardalor;
using Gardalor.Config;
using Gardalor.GUI;
using GUISDK.Helpers;
using HeatMaps.Common;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using System.Windows.Media.Imaging;

internal class HeatMapPlanViewModel : BaseViewModel
{
    /// <summary>
    /// Each entry pairs a time step's selection with its label, and UpperSliderIndex parses that
    /// label as a date. The constructor stores the caller's list reference, so the count-based
    /// properties read it live, but bindings learn of changes only through RaiseTimeStepsChanged.
    /// </summary>
    private readonly List<Tuple<ChannelSelection, string>> _dynamicData;
    /// <summary>
    /// Lock object passed in by the caller; SaveSettings holds it while applying settings to the
    /// time-step selections, so it serializes with any other code locking the same object.
    /// </summary>
    private readonly object _syncLockerPrewriteMotion;
    /// <summary>
    /// Created per instance; it guards applying settings to _motionActivity and so serializes only
    /// this view model's own SaveSettings calls.
    /// </summary>
    private readonly object _syncLockerPrewriteMotionOutput;
    /// <summary>
    /// Whole-period selection, used for the plan frame, for point and region sampling, and for
    /// exports when _isStandartChannels is true.
    /// </summary>
    private readonly ChannelSelection _motionActivity;
    private bool _btnSaveJpgIsEnabled;
    private List<Guid> _channelsToPreview;
    private Guid _currentDisplayedChannel;
    private int _currentTimePeriodIndex;
    private string _endPeriod;
    private string _endTimeSelectedPeriod;
    private BitmapSource _frameImage;
    private bool _isSaveHeatMapsOnPlanEnabled;
    /// <summary>
    /// True after a frame from _motionActivity was chosen, false after a time-step frame; it
    /// decides the data source for channel switches, RefreshFrameAsync and both save commands.
    /// </summary>
    private bool _isStandartChannels;
    private bool _isLoading;
    private ReportSettings _reportSettings;
    private ICommand _saveHeatMapsOnPlanCommand;
    private ICommand _savePictureCommand;
    private string _startPeriod;
    private string _startTimeSelectedPeriod;
    private bool _showMapTimeStep;
    private int _upperSliderIndex;
    /// <summary>
    /// Filled by SaveFrameCSVToJpg with the file numbered 0 and reset to null at the start of each
    /// export.
    /// </summary>
    private string _firstSavedPicturePath;

    public HeatMapPlanViewModel(ChannelSelection model, List<Tuple<ChannelSelection, string>> dynamicData, IPluginsConfigReader pluginsConfigReader, object syncLockerPrewrite)
    {
        // Only this argument is null-checked; the other arguments are stored as given.
        if (pluginsConfigReader == null)
        {
            throw new ArgumentNullException(nameof(pluginsConfigReader));
        }

        _syncLockerPrewriteMotionOutput = new object();
        _syncLockerPrewriteMotion = syncLockerPrewrite;
        _motionActivity = model;
        _dynamicData = dynamicData;
        PluginsConfigReader = pluginsConfigReader;

        BtnSaveJpgIsEnabled = false;
        IsSaveHeatMapsOnPlanEnabled = false;

        // This runs before the event subscription below, so construction never changes the frame.
        // With an empty step list the label lookup gets null, parsing fails and the period strings
        // stay unset.
        UpperSliderIndex = 0;
        // Completes the slider chain: every EndTimeSelectedPeriod assignment now ends in
        // CurrentTimePeriodIndex being updated.
        TimeSelectionChanged += RefreshFrameImageOnSliderChange;
    }

    public IPluginsConfigReader PluginsConfigReader { get; }

    public ReportSettings ReportSettings
    {
        get { return _reportSettings; }
        set
        {
            // The value must be non-null because it is dereferenced at once; period bounds are
            // shown in local time as dd.MM.yy HH:mm:ss.
            _reportSettings = value;
            StartPeriod = ReportSettings.GetOnlyDateTimePeriodSetting().StartPeriod.ToLocalTime().ToString("dd.MM.yy HH:mm:ss");
            EndPeriod = ReportSettings.GetOnlyDateTimePeriodSetting().EndPeriod.ToLocalTime().ToString("dd.MM.yy HH:mm:ss");
            // The settings-backed properties read straight from ReportSettings, so they are
            // re-announced when the object is replaced.
            OnPropertyChanged("LogarithmicScale");
            OnPropertyChanged(nameof(ColorScheme));
            OnPropertyChanged(nameof(Opacity));
        }
    }

    public bool IsLoading
    {
        get { return _isLoading; }
        set
        {
            _isLoading = value;
            OnPropertyChanged(nameof(IsLoading));
        }
    }

    public int TimeStepCount => _dynamicData.Count;

    public ICommand SaveHeatMapsOnPlanCommand
    {
        get
        {
            return _saveHeatMapsOnPlanCommand ?? (_saveHeatMapsOnPlanCommand = new RelayCommand(SaveHeatMapsOnPlan));
        }
    }

    public ICommand SavePicture
    {
        get { return _savePictureCommand ?? (_savePictureCommand = new RelayCommand(SavePictureCommand)); }
    }

    public List<Guid> ChannelsToPreview
    {
        get { return _channelsToPreview; }
        set
        {
            _channelsToPreview = value;
            OnPropertyChanged(nameof(ChannelsToPreview));
        }
    }

    public BitmapSource FrameImage
    {
        get
        {
            return _frameImage;
        }

        set
        {
            if (Equals(_frameImage, value))
            {
                return;
            }

            _frameImage = value;
            OnPropertyChanged(nameof(FrameImage));
        }
    }

    public Guid CurrentDisplayedChannel
    {
        get { return _currentDisplayedChannel; }
        set
        {
            // Repeating the same channel does nothing; a new one is redrawn from the source the
            // last frame came from.
            if (_currentDisplayedChannel == value)
            {
                return;
            }
            _currentDisplayedChannel = value;
            if (_isStandartChannels)
            {
                ShowPlanFrame();
            }
            else
            {
                ShowTimePeriodFrame();
            }

            OnPropertyChanged(nameof(CurrentDisplayedChannel));
        }
    }

    public int CurrentTimePeriodIndex
    {
        get { return _currentTimePeriodIndex; }
        // No range check here; ShowTimePeriodFrame indexes _dynamicData with this value, so it
        // must stay between 0 and PeriodCount, which RefreshFrameImageOnSliderChange keeps.
        set
        {
            if (_currentTimePeriodIndex == value)
            {
                return;
            }

            _currentTimePeriodIndex = value;
            ShowTimePeriodFrame();
            // When the index is already current the method returns early, which is why
            // ShowMapTimeStep calls ShowTimePeriodFrame itself after setting 0.
            OnPropertyChanged("CurrentTimePeriod");
        }
    }

    /// <summary>
    /// Channels exported by both save commands; it must be set before they run.
    /// </summary>
    public List<Guid> CheckedChannels { get; set; }

    public bool BtnSaveJpgIsEnabled
    {
        get
        {
            return _btnSaveJpgIsEnabled;
        }

        set
        {
            if (_btnSaveJpgIsEnabled == value)
            {
                return;
            }

            _btnSaveJpgIsEnabled = value;
            OnPropertyChanged(nameof(BtnSaveJpgIsEnabled));
        }
    }

    public bool IsSaveHeatMapsOnPlanEnabled
    {
        get
        {
            return _isSaveHeatMapsOnPlanEnabled;
        }

        set
        {
            if (_isSaveHeatMapsOnPlanEnabled == value)
            {
                return;
            }

            _isSaveHeatMapsOnPlanEnabled = value;
            OnPropertyChanged(nameof(IsSaveHeatMapsOnPlanEnabled));
        }
    }

    public List<string> TimeStepsNames => _dynamicData.Select(d => d.Item2).ToList();

    public bool DynamicDataExists => _dynamicData.Count > 0;

    public event Action<string> NotificationRaised;

    public Scale ScaleType
    {
        // The getter reads ReportSettings without a null check, while the setter below ignores
        // writes until ReportSettings is set.
        get
        {
            return ReportSettings.ScaleType;
        }

        set
        {
            if (ReportSettings == null)
            {
                return;
            }

            ReportSettings.ScaleType = value;
            OnPropertyChanged("LogarithmicScale");
            // Returns as soon as settings start being applied in the background; the frame is
            // redrawn afterwards.
            RefreshFrameAsync();
        }
    }

    public ImageColorScheme ColorScheme
    {
        get
        {
            return ReportSettings.ColorScheme;
        }

        set
        {
            if (ReportSettings == null)
            {
                return;
            }

            ReportSettings.ColorScheme = value;
            OnPropertyChanged(nameof(ColorScheme));
            RefreshFrameAsync();
        }
    }

    public OpacityTypes Opacity
    {
        get
        {
            return ReportSettings.Opacity;
        }

        set
        {
            if (ReportSettings == null)
            {
                return;
            }

            ReportSettings.Opacity = value;
            OnPropertyChanged(nameof(Opacity));
            RefreshFrameAsync();
        }
    }

    public int UpperSliderIndex
    {
        get
        {
            return _upperSliderIndex;
        }

        set
        {
            // Negative input becomes 0. An index equal to the label count, the slider end, reads
            // the previous label; with 5 labels, index 5 reads label 4 and index 2 reads label 2.
            _upperSliderIndex = value >= 0 ? value : 0;
            // When the chosen label does not parse as a date, the period strings keep their old
            // values.
            if (_upperSliderIndex == TimeStepsNames.Count ? DateTime.TryParse(TimeStepsNames.ElementAtOrDefault(_upperSliderIndex - 1), out var timeSelect) : DateTime.TryParse(TimeStepsNames.ElementAtOrDefault(_upperSliderIndex), out timeSelect))
            {
                // The gap between the first two labels picks the step size: under one day gives
                // hourly text, otherwise daily. With one label the second lookup fails, end stays
                // DateTime.MinValue, the gap is negative and hourly text is used.
                DateTime.TryParse(TimeStepsNames[0], out var start);
                DateTime.TryParse(TimeStepsNames.ElementAtOrDefault(1), out var end);
                if ((end - start).TotalDays < 1)
                {
                    // End is assigned first and raises TimeSelectionChanged, so the frame switches
                    // before StartTimeSelectedPeriod is updated.
                    EndTimeSelectedPeriod = timeSelect.ToShortTimeString();
                    StartTimeSelectedPeriod = timeSelect.AddHours(-1).ToShortTimeString();
                }
                else
                {
                    EndTimeSelectedPeriod = timeSelect.ToString("dd.MM.yy");
                    StartTimeSelectedPeriod = timeSelect.AddDays(-1).ToString("dd.MM.yy");
                }
            }

            OnPropertyChanged(nameof(UpperSliderIndex));
        }
    }

    public string StartTimeSelectedPeriod
    {
        get
        {
            return _startTimeSelectedPeriod;
        }

        set
        {
            _startTimeSelectedPeriod = value;
            OnPropertyChanged(nameof(StartTimeSelectedPeriod));
        }
    }

    public string EndTimeSelectedPeriod
    {
        get
        {
            return _endTimeSelectedPeriod;
        }

        set
        {
            _endTimeSelectedPeriod = value;
            // Raised on every assignment, even when the text is unchanged.
            TimeSelectionChanged?.Invoke();
            OnPropertyChanged(nameof(EndTimeSelectedPeriod));
        }
    }

    public string StartPeriod
    {
        get
        {
            return _startPeriod;
        }

        set
        {
            _startPeriod = value;
            OnPropertyChanged(nameof(StartPeriod));
        }
    }

    public string EndPeriod
    {
        get
        {
            return _endPeriod;
        }

        set
        {
            _endPeriod = value;
            OnPropertyChanged(nameof(EndPeriod));
        }
    }

    public bool ShowMapTimeStep
    {
        get
        {
            return _showMapTimeStep;
        }

        set
        {
            // Turning time steps off returns to the whole-period frame; turning them on starts at
            // step 0.
            if (!value)
            {
                ResetToPlanFrame();
            }
            else
            {
                CurrentTimePeriodIndex = 0;
                // This also fires TimeSelectionChanged when label 0 parses, so the step index is
                // recomputed from the slider.
                UpperSliderIndex = 0;
                ShowTimePeriodFrame();
            }

            // Stored after the redraw, so code run by the redraw still sees the old value.
            _showMapTimeStep = value;
            OnPropertyChanged(nameof(ShowMapTimeStep));
        }
    }

    /// <summary>
    /// Last valid step index; -1 when there are no steps.
    /// </summary>
    public int PeriodCount => _dynamicData.Count - 1;

    public event Action TimeSelectionChanged;

    private void RaisePrewriteOutputMessage(string msg)
    {
        // Does nothing when no one subscribes.
        NotificationRaised?.Invoke(msg);
    }

    /// <summary>
    /// Call after the caller changes the list given to the constructor, because these properties
    /// are computed from it and are not announced otherwise.
    /// </summary>
    public void RaiseTimeStepsChanged()
    {
        OnPropertyChanged(nameof(TimeStepCount));
        OnPropertyChanged(nameof(TimeStepsNames));
        OnPropertyChanged(nameof(DynamicDataExists));
        OnPropertyChanged(nameof(PeriodCount));
    }

    public void ShowPlanFrame()
    {
        // Set before the empty check, so with nothing to preview, later redraws and saves still
        // use the whole-period data.
        _isStandartChannels = true;
        if (ChannelsToPreview == null || !ChannelsToPreview.Any())
        {
            return;
        }

        // The channel is passed by ref, so generation can replace it, which is why the channel is
        // re-announced. A null bitmap leaves the previous FrameImage.
        var bitmap = _motionActivity.GenerateBitmapFromHeatMap(ref _currentDisplayedChannel);
        OnPropertyChanged(nameof(CurrentDisplayedChannel));
        if (bitmap == null)
        {
            return;
        }

        var img = bitmap.BitmapSourceFromBitmap();
        FrameImage = img;
    }

    public void ShowTimePeriodFrame()
    {
        _isStandartChannels = false;
        if (ChannelsToPreview == null || !ChannelsToPreview.Any())
        {
            return;
        }

        // Renders the step at CurrentTimePeriodIndex, which must be a valid index into
        // _dynamicData.
        var bitmap = _dynamicData[CurrentTimePeriodIndex].Item1.GenerateBitmapFromHeatMap(ref _currentDisplayedChannel);
        OnPropertyChanged("CurrentTimePeriod");
        if (bitmap == null)
        {
            return;
        }

        var img = bitmap.BitmapSourceFromBitmap();
        FrameImage = img;
    }

    public void ResetToPlanFrame()
    {
        // Unlike ShowPlanFrame, this does not check ChannelsToPreview.
        var bitmap = _motionActivity.GenerateBitmapFromHeatMap(ref _currentDisplayedChannel);
        OnPropertyChanged("CurrentTimePeriod");
        if (bitmap == null)
        {
            return;
        }

        var img = bitmap.BitmapSourceFromBitmap();
        FrameImage = img;
        // The mode switches only when a bitmap was produced, so a null bitmap leaves the flag as
        // it was.
        _isStandartChannels = true;
    }

    /// <summary>
    /// Being async void, callers cannot await it; it returns at the first await, and the redraw and
    /// IsLoading reset run in the continuation, on the captured context when started from the UI
    /// thread.
    /// </summary>
    public async void RefreshFrameAsync()
    {
        IsLoading = true;

        await ApplySettingsAsync();

        if (_isStandartChannels)
        {
            ResetToPlanFrame();
        }
        else
        {
            ShowTimePeriodFrame();
        }

        IsLoading = false;
    }

    public Task ApplySettingsAsync()
    {
        // Runs SaveSettings on the thread pool so the locks and settings work stay off the calling
        // thread.
        return Task.Run(() => SaveSettings());
    }

    private void SavePictureCommand(object obj)
    {
        SaveFileDialog saveFileDialog = new SaveFileDialog
        {
            Filter = "jpg file (*.jpg)|.jpg",
            FileName = "HeatMap"
        };

        var dialogResult = saveFileDialog.ShowDialog();
        // A cancelled or closed dialog returns silently with no message.
        if (dialogResult != true)
        {
            return;
        }

        string path = saveFileDialog.FileName;
        int index = saveFileDialog.FilterIndex;
        bool isSuccess = false;

        // Index 1 is the only filter entry, the JPEG one.
        if (index == 1)
        {
            isSuccess = SaveFrameCSVToJpg(path);
        }

        if (isSuccess == false)
        {
            RaisePrewriteOutputMessage(Localization.Strings.Plugins.HeatMaps.FailedToSaveFile);
            return;
        }

        if (index == 1)
        {
            // The file that opens is the first one saved, number 0.
            OpenLinkToFileOrFolder(_firstSavedPicturePath);
        }
    }

    private string GetPathWithCamNameFromChannel(string path, int i, Guid guid)
    {
        // Assumes FindChannel returns a channel for this id, since its Name is read below.
        var channel = PluginsConfigReader.FindChannel(guid);
        var dir = Path.GetDirectoryName(path);
        var filenameWithoutExtension = Path.GetFileNameWithoutExtension(path);
        // When the path has no directory part the result is an empty string.
        if (dir == null || filenameWithoutExtension == null)
        {
            return "";
        }

        // The chosen extension is always replaced. Example: C:\out\HeatMap.jpg with i 2 and a
        // channel named Cam gives C:\out\HeatMap_2_Cam.jpg.
        return Path.Combine(dir, filenameWithoutExtension) + "_" + i + "_" + channel.Name + ".jpg";
    }

    private bool SaveFrameCSVToJpg(string path)
    {
        // The counter goes up only for channels that produced a bitmap, so the file numbers stay
        // in sequence. The result is false when nothing was written.
        int counter = 0;
        _firstSavedPicturePath = null;
        foreach (var channelId in CheckedChannels)
        {
            var path2 = GetPathWithCamNameFromChannel(path, counter, channelId);
            // The source follows the current mode and time step, and the using disposes each
            // bitmap right after saving.
            using (Bitmap bitmap = _isStandartChannels ? _motionActivity.GenerateBitmapFromHeatMap(channelId) : _dynamicData[CurrentTimePeriodIndex].Item1.GenerateBitmapFromHeatMap(channelId))
            {
                if (bitmap != null)
                {
                    bitmap.Save(path2, ImageFormat.Jpeg);
                    if (counter == 0)
                    {
                        _firstSavedPicturePath = path2;
                    }

                    counter++;
                }
            }
        }

        return counter > 0;
    }

    private void SaveHeatMapsOnPlan(object obj)
    {
        Dictionary<Guid, Bitmap> heatMapsChannels = new Dictionary<Guid, Bitmap>();
        foreach (var channelId in CheckedChannels)
        {
            // Plan overlays come from the same source as the displayed frame; channels producing
            // none are skipped.
            Bitmap heatMap = _isStandartChannels ? _motionActivity.GenerateHeatMapForPlan(channelId) : _dynamicData[CurrentTimePeriodIndex].Item1.GenerateHeatMapForPlan(channelId);
            if (heatMap != null)
            {
                // CheckedChannels must not hold a repeated id, because Dictionary.Add throws on a
                // duplicate key.
                heatMapsChannels.Add(channelId, heatMap);
            }
        }

        if (heatMapsChannels.Count == 0)
        {
            RaisePrewriteOutputMessage(Localization.Strings.Plugins.HeatMaps.UnsuccessCreateHeatMapToSaveOnPlan);
            return;
        }

        // The plan must contain every channel that produced an overlay; when no plan does, null is
        // passed on.
        var newImage = ImageExtension.GetPlanWithHeatMapsOfChannels(GetPlanByAllCameras(heatMapsChannels.Keys.ToList()), heatMapsChannels);
        // The overlays are disposed once composed, before the dialog, so only newImage outlives
        // this point and each exit below disposes it.
        foreach (var heatMap in heatMapsChannels.Values)
        {
            heatMap.Dispose();
        }
        if (newImage == null)
        {
            RaisePrewriteOutputMessage(Localization.Strings.Plugins.HeatMaps.AllChannelsOnOnePlan);
            return;
        }

        var saveFileDialog = new SaveFileDialog()
        {
            Filter = "jpg file (*.jpg)|.jpg",
            FileName = "HeatMapOnPlan"
        };

        var dialogResult = saveFileDialog.ShowDialog();
        if (dialogResult != true)
        {
            newImage.Dispose();
            return;
        }

        string path = saveFileDialog.FileName;
        if (!string.IsNullOrEmpty(path))
        {
            newImage.Save(path, ImageFormat.Jpeg);
        }

        newImage.Dispose();

        OpenLinkToFileOrFolder(path);
    }

    /// <summary>
    /// Returns the first plan, in GetPlans order, whose camera list contains every given channel.
    /// Example: for channels A and B, plan 1 with A only is skipped and plan 2 with A, B and C is
    /// returned. Null for no channels, no config or no match.
    /// </summary>
    private IPlanDescription GetPlanByAllCameras(IReadOnlyCollection<Guid> channels)
    {
        if (channels == null || !channels.Any() || !PluginsConfigReader.ConfigExists)
        {
            return null;
        }

        List<IPlanDescription> plans = PluginsConfigReader.GetPlans().ToList();
        for (int i = 0; i < plans.Count; i++)
        {
            // The cast assumes each plan's source is a Plan; plans without a camera list are
            // skipped.
            var config = (Gardalor.Config.Plan)plans[i].GetSource();
            if (config.cameras == null)
                continue;
            List<Guid> channelIdsFromPlan = config.cameras.Select(o => o.channel_id).ToList();
            if (channels.All(channelIdsFromPlan.Contains))
            {
                return plans[i];
            }
        }

        return null;
    }

    private static void OpenLinkToFileOrFolder(string path)
    {
        // Starts a process with the path as its file name; the using disposes only the Process
        // object, not the program it started.
        using (Process explorer = new Process())
        {
            explorer.StartInfo.FileName = path;
            explorer.Start();
        }
    }

    /// <summary>
    /// x and y are fractions of the frame from 0 to 1. For example, with width 100, x=0.5 gives
    /// column 50. A value of exactly 1 gives the last cell at the edge.
    /// </summary>
    public double GetPointValue(double x, double y)
    {
        // Samples only the whole-period data for the displayed channel, whichever mode is shown,
        // and returns 0 when none exists.
        MotionActivity<double> activity = _motionActivity.GetMotionActivity(_currentDisplayedChannel);
        if (activity == null)
        {
            return 0;
        }

        int column = Math.Min((int)(x * activity.Width), activity.Width - 1);
        int row = Math.Min((int)(y * activity.Height), activity.Height - 1);
        // Field is row-major: with width 100, x 0.5 and y 0.2 on height 50 give column 50 and row
        // 10, index 1050.
        return activity.Field[row * activity.Width + column];
    }

    public double GetAverageInRegion(double x1, double y1, double x2, double y2)
    {
        MotionActivity<double> activity = _motionActivity.GetMotionActivity(_currentDisplayedChannel);
        if (activity == null)
        {
            return 0;
        }

        // Corners may be given in either order, and both edges are included. Example on a 10 by 10
        // field: (0.1, 0.1) to (0.3, 0.2) gives columns 1 to 3 and rows 1 to 2, six cells
        // averaged.
        int left = (int)(Math.Min(x1, x2) * activity.Width);
        int right = (int)(Math.Max(x1, x2) * activity.Width);
        int top = (int)(Math.Min(y1, y2) * activity.Height);
        int bottom = (int)(Math.Max(y1, y2) * activity.Height);
        int count = 0;
        double sum = 0;
        for (int row = top; row <= bottom; row++)
        {
            int rowOffset = row * activity.Width;
            for (int column = left; column <= right; column++)
            {
                sum += activity.Field[rowOffset + column];
                count++;
            }
        }

        if (count > 0)
        {
            return sum / count;
        }

        return 0;
    }

    private void RefreshFrameImageOnSliderChange()
    {
        if (UpperSliderIndex >= 0)
        {
            // The slider index becomes the index into the step list. An index equal to the step
            // count is past the last element, so it is capped at the last step for the frame
            // lookup in ShowTimePeriodFrame.
            CurrentTimePeriodIndex = Math.Max(Math.Min(UpperSliderIndex, PeriodCount), 0);
        }
    }

    /// <summary>
    /// Does nothing when there is nothing to preview; otherwise it clears IsChanged, then applies
    /// the settings to the whole-period selection and after that to every time step, each under its
    /// own lock.
    /// </summary>
    private void SaveSettings()
    {
        if (ChannelsToPreview == null || !ChannelsToPreview.Any())
        {
            return;
        }

        ReportSettings.IsChanged = false;
        lock (_syncLockerPrewriteMotionOutput)
        {
            _motionActivity.ApplySettings(ReportSettings);
        }

        lock (_syncLockerPrewriteMotion)
        {
            foreach (var period in _dynamicData)
            {
                period.Item1.ApplySettings(ReportSettings);
            }
        }
    }
}
