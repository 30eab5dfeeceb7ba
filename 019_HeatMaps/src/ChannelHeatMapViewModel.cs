using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using Gardalor;
using Gardalor.GUI;
using Localization;
using GUISDK.Controls;
using Strings = Localization.Strings;
using Microsoft.Win32;

#region Settings

/// <summary>
/// ViewModel превью и сохранения тепловых карт каналов
/// </summary>
internal class ChannelHeatMapViewModel : INotifyPropertyChanged
{
    #region Fields

    /// <summary> IPluginsConfigReader </summary>
    private readonly IPluginsConfigReader _pluginsConfigReader;

    /// <summary>
    /// Хранилище изображений
    /// </summary>
    private readonly IImageRepository _imageRepository;

    /// <summary>
    /// Команда сохранить тепловые карты на план
    /// </summary>
    private ICommand _saveHeatMapsOnPlanCommand;

    /// <summary>
    /// Команда сохранить картинку
    /// </summary>
    private ICommand _savePicture;

    /// <summary>
    /// Отмеченые каналы
    /// </summary>
    private List<Guid> _checkedChannels;

    /// <summary>
    /// Изображение превью
    /// </summary>
    private BitmapSource _frameImage;

    /// <summary>
    /// Текущий отображаемый канал
    /// </summary>
    private Guid _currentDisplayedChannel;

    /// <summary>
    /// Идентификаторы каналов в дереве
    /// </summary>
    private List<Guid> _channelsToPreview;

    /// <summary>
    /// Кнопка Сохранить jpg - доступна
    /// </summary>
    private bool _btnSaveJpgIsEnabled;

    /// <summary>
    /// Сохранить тепловые карты на план - доступно
    /// </summary>
    private bool _isSaveHeatMapsOnPlanEnabled;

    #endregion

    #region Get/Set

    /// <summary>
    /// Каналы
    /// </summary>
    public List<Guid> ChannelsToPreview
    {
        // ChannelsToPreview always raises PropertyChanged, even when the same list is assigned
        // again, so bindings re-read it every time.
        get { return _channelsToPreview; }
        set
        {
            _channelsToPreview = value;

            RaisePropertyChanged("ChannelsToPreview");
        }
    }

    /// <summary>
    /// Изображение превью
    /// </summary>
    public BitmapSource FrameImage
    {
        get { return _frameImage; }
        set
        {
            // The check skips the notification when the same BitmapSource is assigned again, so
            // the preview is not redrawn without need.
            if (!Equals(_frameImage, value))
            {
                _frameImage = value;
                RaisePropertyChanged("FrameImage");
            }
        }
    }

    /// <summary>
    /// Текущий отображаемый канал
    /// </summary>
    public Guid CurrentDisplayedChannel
    {
        get { return _currentDisplayedChannel; }
        set
        {
            // The preview is refreshed before the notification, so listeners of
            // CurrentDisplayedChannel see FrameImage already updated for the new channel.
            if (_currentDisplayedChannel != value)
            {
                _currentDisplayedChannel = value;
                RefreshPreviewFrame();
                RaisePropertyChanged("CurrentDisplayedChannel");
            }
        }
    }

    /// <summary>
    /// Отмеченые каналы
    /// </summary>
    public List<Guid> CheckedChannels
    {
        get { return _checkedChannels; }
        // CheckedChannels raises no notification. SaveJpg, SaveHeatMap and HeatMapsSaveOnPlan
        // iterate it directly and need it to be non-null.
        set { _checkedChannels = value; }
    }

    /// <summary>
    /// Кнопка Сохранить jpg - доступна
    /// </summary>
    public bool BtnSaveJpgIsEnabled
    {
        get { return _btnSaveJpgIsEnabled; }
        set
        {
            if (_btnSaveJpgIsEnabled != value)
            {
                _btnSaveJpgIsEnabled = value;
                RaisePropertyChanged("BtnSaveJpgIsEnabled");
            }
        }
    }

    /// <summary>
    /// Сохранить тепловые карты на план - доступно
    /// </summary>
    public bool IsSaveHeatMapsOnPlanEnabled
    {
        get { return _isSaveHeatMapsOnPlanEnabled; }
        set
        {
            if (_isSaveHeatMapsOnPlanEnabled != value)
            {
                _isSaveHeatMapsOnPlanEnabled = value;
                RaisePropertyChanged("IsSaveHeatMapsOnPlanEnabled");
            }
        }
    }

    #endregion

    #region Events

    /// <summary> Событие исключения </summary>
    public event Action<string> ErrorOccurred;

    #endregion

    #region Construct

    /// <summary>
    /// .ctor
    /// </summary>
    /// <param name="imageRepository"></param>
    /// <param name="pluginsConfigReader"></param>
    public ChannelHeatMapViewModel(IImageRepository imageRepository, IPluginsConfigReader pluginsConfigReader)
    {
        // Only the config reader is checked here. A null image repository is accepted, and the
        // first preview or save then fails on use.
        if (pluginsConfigReader == null)
            throw new ArgumentNullException("pluginsConfigReader");

        _imageRepository = imageRepository;
        _pluginsConfigReader = pluginsConfigReader;

        // Both save buttons start disabled. They stay disabled until something outside this class
        // enables them.
        BtnSaveJpgIsEnabled = false;
        IsSaveHeatMapsOnPlanEnabled = false;
    }

    #endregion

    #region Plugin

    /// <summary> PluginsConfigReader </summary>
    public IPluginsConfigReader PluginsConfigReader
    {
        get { return _pluginsConfigReader; }
    }

    #endregion

    /// <summary>
    /// Сгенерировать событие ErrorOccurred
    /// </summary>
    /// <param name="message">Описание ошибки</param>
    private void OnExeptionOccured(string message)
    {
        Action<string> handler = ErrorOccurred;
        if (handler != null)
        {
            handler(message);
        }
    }

    /// <summary>
    /// Событие свойство изменено
    /// </summary>
    public event PropertyChangedEventHandler PropertyChanged;

    /// <summary>
    /// Сгенерировать событие PropertyChanged
    /// </summary>
    /// <param name="propertyName"></param>
    protected virtual void RaisePropertyChanged(string propertyName)
    {
        PropertyChangedEventHandler handler = PropertyChanged;
        if (handler != null)
        {
            handler(this, new PropertyChangedEventArgs(propertyName));
        }
    }

    /// <summary>
    /// Перерисовать изображение
    /// </summary>
    public void RefreshPreviewFrame()
    {
        // Without channels in the tree there is nothing to preview, so the current frame and
        // channel are left as they are.
        if (ChannelsToPreview == null || ChannelsToPreview.Count == 0)
            return;

        // FindImage takes the channel by ref and may replace it with another channel. The
        // notification is then raised so the view follows the channel actually shown.
        Bitmap image = _imageRepository.FindImage(ref _currentDisplayedChannel);
        RaisePropertyChanged("CurrentDisplayedChannel");

        // When no image is found the previous frame stays on screen, but the channel notification
        // has already been raised.
        if (image == null)
            return;

        var bitmapImage = BitmapConverter.ToBitmapSource(image);
        FrameImage = bitmapImage;
    }

    #region Commands

    /// <summary>
    /// Получить комманду SaveHeatMapsOnPlan
    /// </summary>
    public ICommand SaveHeatMapsOnPlanCommand
    {
        get
        {
            return _saveHeatMapsOnPlanCommand ?? (_saveHeatMapsOnPlanCommand = new RelayCommand(HeatMapsSaveOnPlan));
        }
    }

    /// <summary>
    /// Получить комманду SavePicture
    /// </summary>
    public ICommand SavePicture
    {
        get { return _savePicture ?? (_savePicture = new RelayCommand(SaveJpg)); }
    }

    #endregion

    #region Commands Methods

    /// <summary>
    /// команда SavePicture
    /// </summary>
    private void SaveJpg(object o)
    {
        string fileName = null;
        int filterIndex = 0;

        // The only filter is jpg, so FilterIndex is 1 after a normal choice. Any other index is
        // reported as a failed save.
        var sfd = new SaveFileDialog { Filter = "jpg file (*.jpg)|*.jpg", FileName = "HeatMap" };
        if (sfd.ShowDialog() != true)
            return;

        fileName = sfd.FileName;
        filterIndex = sfd.FilterIndex;
        bool isSaved = false;
        switch (filterIndex)
        {
            case 1:
                isSaved = SaveHeatMap(fileName);
                break;
            default:
                break;
        }

        if (!isSaved)
        {
            OnExeptionOccured(Strings.Plugins.HeatMaps.FailedToSaveFile);
            return;
        }

        switch (filterIndex)
        {
            case 1:
                // Only the first saved file is opened. Its index is 0 and its name comes from the
                // first checked channel that has a heat map.
                OpenFileInNet(GetPathOfHeatMap(fileName, 0, CheckedChannels.FirstOrDefault(id => _imageRepository.GetHeatMap(id) != null)));
                return;
            default:
                break;
        }
    }

    /// <summary>
    /// Получить имя файла тепловой карты для канала channelId, в формате "имя_для_i-ого_канала_channel_name.jpg"
    /// </summary>
    /// <param name="mainFile"></param>
    /// <param name="i"></param>
    /// <param name="channelId"></param>
    /// <returns></returns>
    private string GetPathOfHeatMap(string mainFile, int i, Guid channelId)
    {
        // FindChannel's result is used without a check, so a channel missing from the config fails
        // when its Name is read.
        IChannelDescription channelDescription = PluginsConfigReader.FindChannel(channelId);
        string directoryPath = Path.GetDirectoryName(mainFile);
        string fileName = Path.GetFileNameWithoutExtension(mainFile);

        // Path.GetDirectoryName returns null for a root path. An empty string is then returned
        // instead of a file name.
        if (directoryPath == null || fileName == null)
            return "";

        // Example: "C:\Maps\HeatMap.jpg", i = 2, channel "Gate" gives
        // "C:\Maps\HeatMap_2_Gate.jpg". Any extension the user typed is replaced with .jpg.
        string channelFile = Path.Combine(directoryPath, fileName) + "_" + i + "_" + channelDescription.Name + ".jpg";

        return channelFile;
    }

    /// <summary>
    /// Сохранить все тепловые карты в файлы
    /// </summary>
    /// <returns></returns>
    private bool SaveHeatMap(string mainFile)
    {
        // The index grows only for maps that were actually saved, so the numbering 0, 1, 2 has no
        // gaps even when a channel has no heat map.
        int i = 0;
        foreach (var channelId in CheckedChannels)
        {
            // The name is built before the map is looked up. A channel with no map takes no index,
            // and the next channel reuses the same i.
            string fileName = GetPathOfHeatMap(mainFile, i, channelId);

            Bitmap heatMap = _imageRepository.GetHeatMap(channelId);

            if (heatMap != null)
            {
                heatMap.Save(fileName, System.Drawing.Imaging.ImageFormat.Jpeg);
                i++;
            }
        }

        // The result is false when no map was saved. Exceptions from Save are not caught here.
        return i > 0;
    }

    /// <summary>
    /// Сохранить тепловые карты на план
    /// </summary>
    /// <param name="obj"></param>
    private void HeatMapsSaveOnPlan(object obj)
    {
        // Thumbnails are used here, not the full heat maps written by SaveJpg. Channels without a
        // thumbnail are left out, and so are left out of the plan search.
        Dictionary<Guid, Bitmap> heatMaps = new Dictionary<Guid, Bitmap>();
        foreach (var checkedChannel in CheckedChannels)
        {
            Bitmap heatMap = _imageRepository.GetThumbnail(checkedChannel);

            if (heatMap != null)
                heatMaps.Add(checkedChannel, heatMap);
        }

        if (heatMaps.Count == 0)
        {
            OnExeptionOccured(Strings.Plugins.HeatMaps.UnsuccessCreateHeatMapToSaveOnPlan);
            return;
        }

        // FindPlan returns null when no plan holds every channel that has a thumbnail. A null
        // result from the composer is then reported as "all channels on one plan".
        Bitmap picture = PlanHeatMapComposer.ComposeHeatMapOnPlan(FindPlan(heatMaps.Keys.ToList()), heatMaps);
        if (picture == null)
        {
            OnExeptionOccured(Strings.Plugins.HeatMaps.AllChannelsOnOnePlan);
            return;
        }

        using (picture)
        {
            var sfd = new SaveFileDialog { Filter = "jpg file (*.jpg)|*.jpg", FileName = "HeatMapOnPlan" };
            if (sfd.ShowDialog() != true)
                return;

            string fileName = sfd.FileName;
            // An empty name skips the save, yet the file is still opened with that name.
            if (!String.IsNullOrEmpty(fileName))
                picture.Save(fileName, System.Drawing.Imaging.ImageFormat.Jpeg);

            OpenFileInNet(fileName);
        }
    }

    /// <summary>
    /// Найти план на котором расположены все камеры
    /// </summary>
    /// <param name="listChannelId"></param>
    /// <returns></returns>
    private IPlanDescription FindPlan(List<Guid> listChannelId)
    {
        if (listChannelId == null || listChannelId.Count == 0)
            return null;

        if (!PluginsConfigReader.ConfigExists)
            return null;

        // Plans are checked in config order, and the first plan holding all the channels wins.
        List<IPlanDescription> planDescriptions = PluginsConfigReader.GetPlans().ToList();
        int count = planDescriptions.Count;
        for (int i = 0; i < count; i++)
        {
            // GetSource is cast directly to Gardalor.Config.Plan. Any other source type throws
            // InvalidCastException.
            var cameras = ((Gardalor.Config.Plan)planDescriptions[i].GetSource()).cameras;
            if (cameras == null)
                continue;
            var plans = cameras.Select(camera => camera.channel_id).ToList();
            if (listChannelId.All(plans.Contains))
                return planDescriptions[i];
        }


        return null;
    }

    /// <summary>
    /// Открыть файл в приложении по умолчанию
    /// </summary>
    /// <param name="path"></param>
    private void OpenFileInNet(string path)
    {
        // Setting only FileName on a Process opens the file with its associated application
        // through the shell, which is the .NET Framework default. The Process object is disposed
        // right after start, and the launched application keeps running.
        using (var proc = new Process())
        {
            proc.StartInfo.FileName = path;
            proc.Start();
        }
    }
    #endregion
}

#endregion
