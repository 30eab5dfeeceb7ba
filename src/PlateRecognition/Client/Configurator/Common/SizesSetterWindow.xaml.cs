/*
 * Lets the user set a minimal and maximal width over a live video frame, stored as fractions of
 * the displayed frame width. The constructor loads the template image into both width controls,
 * converts the incoming fractions to pixels through the two value setters, places the controls and
 * asks the archive viewer to show the channel from 20 seconds ago. Frames arrive through
 * OnNewFrameCame and can be paused through PlayPauseCommand. Submitting closes with DialogResult
 * true, any other close gives false.
 */
using Gardalor.GUI;
using GUISDK.Controls;
using PlateRecognition.Client.Configurator.VitSettingsEditor;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;

namespace PlateRecognition.Client.Configurator.Common
{
    /// <summary>
    /// Логика взаимодействия для SizesSetterWindow.xaml
    /// </summary>
    public partial class SizesSetterWindow : Window, INotifyPropertyChanged
    {
        /// <summary>
        /// Channel shown by the archive viewer.
        /// </summary>
        private readonly Guid _channelId;
        private const int MinWidthPix = 20;
        private System.Windows.Media.Imaging.WriteableBitmap _wBmp;
        private bool _paused;
        /// <summary>
        /// Fraction of _actualWidth; the pixel value is this fraction times _actualWidth.
        /// </summary>
        private double _minimalSize;
        private double _maximalSize;
        /// <summary>
        /// Pixel width the fractions refer to; it starts as the frame element's Width and is
        /// replaced by the canvas ActualWidth when a setter runs after layout.
        /// </summary>
        private double _actualWidth;
        private bool _enableClose;
        private readonly ICommand _playPauseCommand;

        /// <summary>
        /// Returns the stored fraction, not a pixel count.
        /// </summary>
        public double MinWidth
        {
            get { return _minimalSize; }
        }

        public double MaxWidth
        {
            get { return _maximalSize; }
        }

        public ICommand PlayPauseCommand
        {
            get { return _playPauseCommand; }
        }

        public SizesSetterWindow(AutoTemplate tmpl, double minSize, double maxSize, Guid channelId)
        {
            _channelId = channelId;
            InitializeComponent();

            _playPauseCommand = new RelayCommand(PlayPauseStatusChange, o => true);

            if (tmpl != null)
            {
                MinWidthControl.ImageSource = tmpl.TemplateImage;
                MaxWidthControl.ImageSource = tmpl.TemplateImage;
            }

            _actualWidth = FrameRender3.Width;

            // With a frame Width of 640 and minSize 0.05, the setter receives 32 and stores 32 /
            // 640 = 0.05, provided the canvas has no ActualWidth yet.
            MinimalWidthValue = minSize * _actualWidth;
            MaximalWidthValue = maxSize * _actualWidth;

            MinWidthControl.LeftPoint.X = 100;
            MinWidthControl.LeftPoint.Y = 100;
            MaxWidthControl.LeftPoint.X = 100;
            MaxWidthControl.LeftPoint.Y = 200;

            // Playback starts 20 seconds before now; any exception is swallowed so the window
            // still opens without video.
            try
            {
                ArchiveVideoViewer.SwitchToChannel(_channelId, DateTime.Now.AddSeconds(-20));
            }
            catch (Exception)
            {
                // ignored
            }
            DataContext = this;
        }

        /// <summary>
        /// Reads and writes pixels while storing a fraction. PropertyChanged is raised only when
        /// the fraction changes, so a binding writing the same value back does not cause another
        /// notification.
        /// </summary>
        public double MinimalWidthValue
        {
            get
            {
                return _minimalSize * _actualWidth;
            }
            set
            {
                if (Canvas.ActualWidth > 0)
                {
                    if (_actualWidth != Canvas.Width)
                    {
                        _actualWidth = Canvas.ActualWidth;
                    }
                }

                var newValue = value / _actualWidth;

                if (newValue != _minimalSize)
                {
                    _minimalSize = newValue;
                    OnPropertyChanged();
                }
            }
        }

        /// <summary>
        /// Same conversion as MinimalWidthValue, applied to the maximal fraction.
        /// </summary>
        public double MaximalWidthValue
        {
            get
            {
                return _maximalSize * _actualWidth;
            }
            set
            {
                if (Canvas.ActualWidth > 0)
                {
                    if (_actualWidth != Canvas.Width)
                    {
                        _actualWidth = Canvas.ActualWidth;
                    }
                }

                var newValue = value / _actualWidth;

                if (newValue != _maximalSize)
                {
                    _maximalSize = newValue;
                    OnPropertyChanged();
                }
            }
        }

        /// <summary>
        /// Same frame handling as the zone editor, except the frame element's display size is not
        /// changed here.
        /// </summary>
        public void OnNewFrameCame(int width, int height, int offset, int stride, byte[] pixels, int bpp)
        {
            if (!_paused)
            {
                if (_wBmp == null || Math.Abs(_wBmp.Width - width) > 0.001 || Math.Abs(_wBmp.Height - height) > 0.001)
                {
                    _wBmp = new System.Windows.Media.Imaging.WriteableBitmap(width, height, 96, 96, System.Windows.Media.PixelFormats.Bgr24, null);
                    FrameRender3.Source = _wBmp;
                    TextBlockNoConnection.Visibility = Visibility.Collapsed;                    
                }
                _wBmp.WritePixels(new Int32Rect(0, 0, width, height), pixels, stride, 0);
            }
        }

        private void BtSubmitClick(object sender, RoutedEventArgs e)
        {
            // Set before Close, because Close raises Closing at once and WindowClosing turns this
            // flag into DialogResult.
            _enableClose = true;

            SaveChanges();

            Close();
        }

        private void SaveChanges()
        {
            var res = new List<System.Windows.Controls.Border>();

            for (int i = 0; i < Canvas.Children.Count; i++)
            {
                var border = Canvas.Children[i] as System.Windows.Controls.Border;
                if (border != null)
                {
                    res.Add(border);
                }
            }
        }

        private void WindowClosing(object sender, CancelEventArgs e)
        {
            DialogResult = _enableClose;
        }

        /// <summary>
        /// Unboxing a null or non-bool command parameter throws.
        /// </summary>
        private void PlayPauseStatusChange(object sender)
        {
            bool arg = (bool)sender;
            _paused = arg;
        }

        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// CallerMemberName fills in the calling property's name, so setters call this with no
        /// argument.
        /// </summary>
        protected virtual void OnPropertyChanged([global::System.Runtime.CompilerServices.CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
