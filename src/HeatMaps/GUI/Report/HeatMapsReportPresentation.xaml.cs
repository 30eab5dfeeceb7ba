/*
 * Hosts the report presentation view and its view model, which displays and exports heat maps
 * obtained from an IPictureSource. The view model shows the picture of CurrentDisplayedChannel as
 * a BitmapSource and lets the source substitute another camera when the requested one has none.
 * Two commands export pictures for CheckedChannels: one writes a numbered JPEG per camera, the
 * other combines the cameras' thumbnails with a plan into one JPEG. Both then start a process on
 * the written file and report failures through ExportMessageOccured.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using Gardalor.Config;
using Gardalor.GUI;
using HeatMaps.GUI.Report;
using Localization;
using Microsoft.Win32;

public partial class ReportPresentationView : UserControl
{
    public ReportPresentationView(HeatMapsReportPresentationViewModel o)
    {
        InitializeComponent();
        DataContext = o;
    }

    public UserControl View => this;
}

namespace HeatMaps.GUI.Report
{
    [Serializable]
    public class HeatMapsReportPresentationViewModel : INotifyPropertyChanged
    {
        #region ICommands

        private readonly IPictureSource _picturesGenerator;
        private ICommand _saveHeatMapsOnPlanCommand;
        private ICommand _savePictureCommand;
        public event Action<string> ExportMessageOccured;

        private void RaiseExportMessageOccured(string arg2)
        {
            // Copying the delegate to a local before the null check keeps a concurrent unsubscribe
            // from turning it null between the check and the call.
            Action<string> handler = ExportMessageOccured;

            if (handler != null) 
                handler(arg2);
        
        }

        public HeatMapsReportPresentationViewModel(IPictureSource picturesGenerator)
        {
            _picturesGenerator = picturesGenerator;
            // Both export buttons start disabled; no event is raised here because false equals the
            // field default.
            BtnSaveJpgIsEnabled = false;
            IsSaveHeatMapsOnPlanEnabled = false;
        }

        #endregion

        #region ViewModel

        #region PropertyChanged

        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged(string propertyName)
        {
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null) handler(this, new PropertyChangedEventArgs(propertyName));
        }
		
		#endregion

        private List<Guid> _channelsToPreview;
        private BitmapSource _frameImage;
        private Guid _currentDisplayedChannel;
        [NonSerialized]
        private string _firstJpegFileName;

        public void ShowBitmapWithFrameViewer()
        {
            // Without a preview list nothing is rendered and FrameImage keeps its previous image.
            if (ChannelsToPreview == null || ChannelsToPreview.Count == 0)
                return;

            // The field is passed by ref so the source can swap in a fallback camera; the change
            // is announced directly rather than through the setter, which would call this method
            // again.
            Bitmap bitmap = _picturesGenerator.GenerateBitmapAndReturnIt(ref _currentDisplayedChannel);
            OnPropertyChanged("CurrentDisplayedChannel");

            // A null picture leaves FrameImage as it was.
            if (bitmap == null)
                return;

            BitmapSource source = ImageConverter.BitmapToBitmapSource(bitmap);

            FrameImage = source;
        }

        #region Свойства биндинга с кнопками

        public ICommand SaveHeatMapsOnPlanCommand
        {
            get { return _saveHeatMapsOnPlanCommand ?? (_saveHeatMapsOnPlanCommand = new RelayCommand(SaveHeatMapsOnPlan)); }
        }

        public ICommand SavePicture => _savePictureCommand ?? (_savePictureCommand = new RelayCommand(SavePictureClick));

        private void SavePictureClick(object o)
        {
            string fileName = null;
            int filterIndex = 0;

            var dlg = new SaveFileDialog { Filter = "jpg file (*.jpg)|.jpg", FileName = "HeatMap" };

            // A cancelled dialog returns without any message.
            if (dlg.ShowDialog() != true)
                return;

            fileName = dlg.FileName;
            filterIndex = dlg.FilterIndex;

            bool isOk = false;

            // The dialog offers a single filter and FilterIndex is one-based, so a normal save
            // gives 1.
            if (filterIndex == 1) // Jpeg
            {
                isOk = SaveBmpToJpegs(fileName);
            }

            // False here means no checked channel had a picture to write, or the filter index was
            // not 1.
            if (!isOk)
            {
                RaiseExportMessageOccured(Strings.Plugins.HeatMaps.FailedToSaveFile);
                return;
            }

            if (filterIndex != 1) return;

            // Opens the file SaveBmpToJpegs wrote with counter 0, for the first checked channel
            // that had a picture.
            OpenPictureWithExternalProgram(_firstJpegFileName);
        }

        /// <summary>
        /// Drops the extension the user typed and appends the counter and channel name: base
        /// D:\out\HeatMap.jpg, counter 0 and a channel named Hall give D:\out\HeatMap_0_Hall.jpg.
        /// Returns an empty string when Path.GetDirectoryName yields null, as for a root path.
        /// </summary>
        private string GetJpegFileName(string fileNameBase, int counter, Guid channelId)
        {
            SecChannel ch = AppHost.Config.ChannelsConfig.GetChannel(channelId);

            string directory = Path.GetDirectoryName(fileNameBase);
            string nameWithoutExtension = Path.GetFileNameWithoutExtension(fileNameBase);

            if (directory == null || nameWithoutExtension == null)
                return "";


            return Path.Combine(directory, nameWithoutExtension) + "_" + counter + "_" + ch.Name + ".jpg";
        }

        private bool SaveBmpToJpegs(string fileNameBase)
        {
            int counter = 0;

            // The counter rises only for channels that had a picture, so saved files are numbered
            // 0, 1, 2 without gaps and channels with no picture are skipped. Any true result comes
            // from a run that wrote a file with counter 0, so _firstJpegFileName then names this
            // run's first file.
            foreach (var ch in CheckedChannels)
            {
                string fileName = GetJpegFileName(fileNameBase, counter, ch);

                Bitmap bitmap = _picturesGenerator.GetPicture(ch);

                if (bitmap != null)
                {
                    bitmap.Save(fileName, ImageFormat.Jpeg);
                    if (counter == 0)
                        _firstJpegFileName = fileName;
                    counter++;
                }
            }

            return counter > 0;
        }

        /// <summary>
        /// Thumbnails come from the generator's maps and stay owned by it, so only the combined
        /// finishBmp is disposed here, on both the cancel and the save path.
        /// </summary>
        private void SaveHeatMapsOnPlan(object o)
        {
            var bitmaps = new Dictionary<Guid, Bitmap>();

            foreach (var ch in CheckedChannels)
            {
                var bmp = _picturesGenerator.GetThumbnail(ch);

                if(bmp!=null)
                    bitmaps.Add(ch,bmp);
            }

            if (bitmaps.Count == 0)
            {
                RaiseExportMessageOccured(Strings.Plugins.HeatMaps.UnsuccessCreateHeatMapToSaveOnPlan);
                return;
            }

            // The plan is chosen from the ids of channels that had a thumbnail, not from all
            // checked channels; a null result is reported with the AllChannelsOnOnePlan message.
            var finishBmp = HeatMapPlanCombiner.CombineHeatMapImagesWithPlan(HeatMapPlanCombiner.GetPlan(bitmaps.Keys.ToList()), bitmaps);

            if (finishBmp == null)
            {
                RaiseExportMessageOccured(Strings.Plugins.HeatMaps.AllChannelsOnOnePlan);
                return;
            }

            var dlg = new SaveFileDialog { Filter = "jpg file (*.jpg)|.jpg", FileName = "HeatMapOnPlan" };

            if (dlg.ShowDialog() != true)
            {
                finishBmp.Dispose();
                return;
            }

            var fileName = dlg.FileName;

            if (!String.IsNullOrEmpty(fileName))
                finishBmp.Save(fileName, ImageFormat.Jpeg);

            finishBmp.Dispose();

            OpenPictureWithExternalProgram(fileName);
        }

        private void OpenPictureWithExternalProgram(string fileName)
        {
            // Disposing the Process object releases only its handle; the started program keeps
            // running.
            using (var processHeatMap = new Process())
            {
                processHeatMap.StartInfo.FileName = fileName;
                processHeatMap.Start();
            }
        }

        /// <summary>
        /// Список камер для предпросмотра
        /// </summary>
        public List<Guid> ChannelsToPreview
        {
            get { return _channelsToPreview; }
            set
            {
                _channelsToPreview = value;
                OnPropertyChanged("ChannelsToPreview");
            }
        }


        /// <summary>
        /// Изображение слоя
        /// </summary>
        public BitmapSource FrameImage
        {
            get { return _frameImage; }
            set
            {
                // Setting the same image object again raises no notification.
                if (!Equals(_frameImage, value))
                {
                    _frameImage = value;
                    OnPropertyChanged("FrameImage");
                }
            }
        }

        /// <summary>
        /// Текущая показываемая камера
        /// </summary>
        public Guid CurrentDisplayedChannel
        {
            get { return _currentDisplayedChannel; }
            set
            {
                // The new id is stored before rendering, and ShowBitmapWithFrameViewer may
                // overwrite it with the source's fallback camera before the change is announced.
                if (_currentDisplayedChannel != value)
                {
                    _currentDisplayedChannel = value;
                    ShowBitmapWithFrameViewer();
                    OnPropertyChanged("CurrentDisplayedChannel");
                }

            }
        }

        /// <summary>
        /// Channel ids that both exports iterate; it raises no change notification, so bindings do
        /// not see reassignments.
        /// </summary>
        public List<Guid> CheckedChannels { get; set; }

        #region Кнопка Save as JPG

        private bool _btnSaveJpgIsEnabled;
        public bool BtnSaveJpgIsEnabled
        {
            get { return _btnSaveJpgIsEnabled; }
            set
            {
                if (_btnSaveJpgIsEnabled != value)
                {
                    _btnSaveJpgIsEnabled = value;
                    OnPropertyChanged("BtnSaveJpgIsEnabled");
                }
            }
        }
        #endregion

        #region Кнопка "Вывести на план"

        private bool _isSaveHeatMapsOnPlanEnabled;
        public bool IsSaveHeatMapsOnPlanEnabled
        {
            get { return _isSaveHeatMapsOnPlanEnabled; }
            set
            {
                if (_isSaveHeatMapsOnPlanEnabled != value)
                {
                    _isSaveHeatMapsOnPlanEnabled = value;
                    OnPropertyChanged("IsSaveHeatMapsOnPlanEnabled");
                }
            }
        }
        #endregion

        #endregion

        #endregion
    }


}
