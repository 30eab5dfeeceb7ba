/*
 * Dialog for marking a rectangular region on a live video frame. The region is kept twice: _rect
 * in pixels of the frame area and _value as fractions of its width and height. Mouse drag and the
 * wheel update both. The Value setter updates only _value and sets IsValueChange, so the next
 * frame rebuilds _rect through Initialize. Redraw then sizes the grid cells around the rectangle.
 * Frames are copied into a WriteableBitmap unless PlayPauseCommand has paused them, and closing
 * sets DialogResult from EnableClose.
 */
using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using Gardalor.GUI;
using GUISDK.Controls;

namespace PlateRecognition.Client.Configurator.Common
{
    internal partial class SizeSetterWindow
    {
        private WriteableBitmap _wBmp;
        private bool _paused;
        private Rect _rect  = new Rect(0.0, 0.0, 0.0, 0.0);
        private Rect _value = new Rect(0.0, 0.0, 0.0, 0.0);

        /// <summary>
        /// Set by the Value setter. The next frame then rebuilds the bitmap and re-initializes the
        /// rectangle from Value instead of clearing it.
        /// </summary>
        public bool IsValueChange;
        private string _helpText;
        private string _closeDialogName;
        public bool EnableClose;

        private bool _isNeedShowRectValues = true;
        private bool _isExtending;
        private Point _startPoint;
        private Point _endPoint;
        private readonly ICommand _playPauseCommand;

        public Rect Value
        {
            get { return _value; }
            set
            {
                _value        = value;
                IsValueChange = true;
                Redraw();
            }
        }

        public string CloseDialogName
        {
            get { return _closeDialogName; }
            set { _closeDialogName = value; }
        }

        public string HelpText
        {
            get { return _helpText; }
            set { _helpText = value; }
        }

        public bool IsNeedShowRectValues
        {
            get { return _isNeedShowRectValues; }
            set { _isNeedShowRectValues = value; }
        }

        public ICommand PlayPauseCommand
        {
            get { return _playPauseCommand; }
        }

        public SizeSetterWindow()
        {
            InitializeComponent();
            _playPauseCommand = new RelayCommand(PlayPauseStatusChange, o => true);
            DataContext       = this;
        }

        /// <summary>
        /// Sizes the frame cells in pixels and converts the fractional value to pixels. For
        /// example, (0.1, 0.2, 0.5, 0.25) at 640×480 gives a rectangle at (64, 96) of size 320×120.
        /// </summary>
        public void Initialize(int width, int height, Rect initialValue)
        {
            cdFrame.Width    = new GridLength(width, GridUnitType.Pixel);
            rdFrame.Height   = new GridLength(height, GridUnitType.Pixel);
            _value           = initialValue;
            _rect            = initialValue;
            _rect.Scale(width, height);
            Redraw();
        }

        public void OnNewFrameCame(int width, int height, int offset, int stride, byte[] pixels, int bpp)
        {
            if (_paused == true) return;

            // A new bitmap is made on the first frame, when the frame size changes, or after Value
            // was set.
            if (_wBmp == null || _wBmp.Width != width || _wBmp.Height != height || IsValueChange)
            {
                _wBmp = new WriteableBitmap(width, height, 96, 96, System.Windows.Media.PixelFormats.Bgr24,
                                            null);
                // The display area is fixed at 640×480 whatever the frame size, and without a
                // pending Value the selection is reset to empty and hidden.
                Initialize(640, 480, IsValueChange ? _value : new Rect(0.0,0.0,0.0,0.0));
                img.Source    = _wBmp;
                IsValueChange = false;
            }

            _wBmp.WritePixels(new Int32Rect(0, 0, width, height), pixels, stride, 0);
        }

        private void Redraw()
        {
            // The rectangle is hidden only when both sides are non-positive; a zero width with a
            // positive height still lays out the cells.
            if (_value.Width <= 0.0 && _value.Height <= 0.0)
            {
                HideExtend();
                return;
            }
            // Columns and rows 1 to 3 hold the space before the rectangle, the rectangle itself
            // and the space after it, so their sum matches the frame size.
            rectGrid.ColumnDefinitions[1].Width = new GridLength(_rect.X);
            rectGrid.ColumnDefinitions[2].Width = new GridLength(_rect.Width);
            rectGrid.ColumnDefinitions[3].Width = new GridLength(cdFrame.Width.Value - _rect.Right);
            rectGrid.RowDefinitions[1].Height = new GridLength(_rect.Y);
            rectGrid.RowDefinitions[2].Height = new GridLength(_rect.Height);
            rectGrid.RowDefinitions[3].Height = new GridLength(rdFrame.Height.Value  - _rect.Bottom);
            // Labels show the fractional size as whole percentages; a width of 0.254 shows as 25%.
            tbObjX.Text = $"{_value.Width*100:F0}%";
            tbObjY.Text = $"{_value.Height*100:F0}%";
            
            ShowExtend();
        }

        private void HideExtend()
        {
            objRect.Visibility = Visibility.Hidden;
        }

        private void ShowExtend()
        {
            if (objRect.Visibility != Visibility.Visible)
                objRect.Visibility = Visibility.Visible;
        }

        private void ReCalcValue()
        {
            // Handles a drag in any direction. Dragging from (100, 50) to (40, 110) in a 640×480
            // area gives pixels (40, 50, 60, 60) and fractions (0.0625, 0.104, 0.09375, 0.125).
            _rect.X      = Math.Min(_startPoint.X, _endPoint.X);
            _rect.Y      = Math.Min(_startPoint.Y, _endPoint.Y);
            _rect.Width  = Math.Abs(_startPoint.X - _endPoint.X);
            _rect.Height = Math.Abs(_startPoint.Y - _endPoint.Y);
            _value       = _rect;
            _value.Scale(1.0/cdFrame.Width.Value, 1.0/rdFrame.Height.Value);
        }

        private void BkgrRectMouseUp(object sender, MouseButtonEventArgs e)
        {
            _isExtending = false;
        }

        private void BkgrRectMouseMove(object sender, MouseEventArgs e)
        {
            if (!_isExtending) return;
            var p = e.GetPosition(bkgrRect);
            // Clamps the drag end to the background so the rectangle stays inside the frame area.
            if (p.X < 0.0) p.X = 0.0;
            if (p.Y < 0.0) p.Y = 0.0;
            if (p.X > bkgrRect.ActualWidth) p.X = bkgrRect.ActualWidth;
            if (p.Y > bkgrRect.ActualHeight) p.Y = bkgrRect.ActualHeight;
            _endPoint = p;
            ReCalcValue();
            Redraw();
        }

        private void BkgrRectMouseDown(object sender, MouseButtonEventArgs e)
        {
            _startPoint = e.GetPosition(bkgrRect);
            // A press left of or above the background is ignored and starts no drag.
            if (!(_startPoint.X >= 0.0) || !(_startPoint.Y >= 0.0)) return;
            _endPoint    = _startPoint;
            _isExtending = true;
            ReCalcValue();
            Redraw();
        }

        private void RectGridMouseWheel(object sender, MouseWheelEventArgs e)
        {
            // Wheel up grows each side by 1% of itself, capped at the frame edge. Height 0.5
            // becomes 0.505, but a width of 0.7 at X 0.3 stays at 0.7.
            if (e.Delta > 0)
            {
                _value.Height = Math.Min(_value.Height + _value.Height / 100, 1.0 - _value.Y);
                _value.Width = Math.Min(_value.Width + _value.Width / 100, 1.0 - _value.X);
                _rect = _value;
                _rect.Scale(cdFrame.Width.Value, rdFrame.Height.Value);
                Redraw();
            }
            else
            {
                // Wheel down shrinks each side by 1% with no lower bound, so 0.5 becomes 0.495 and
                // repeated turns approach zero.
                _value.Height = _value.Height - _value.Height / 100;
                _value.Width = _value.Width - _value.Width / 100;
                _rect = _value;
                _rect.Scale(cdFrame.Width.Value, rdFrame.Height.Value);
                Redraw();
            }
        }
        private void BtSubmitClick(object sender, RoutedEventArgs e)
        {
            EnableClose = true;
            this.Close();
        }

        private void WindowClosing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Closing any way other than the submit button, such as from the title bar, gives a
            // false result.
            DialogResult = EnableClose;
        }

        private void PlayPauseStatusChange(object sender)
        {
            // The command parameter must be a bool: true pauses frame updates and false resumes
            // them.
            var state = (bool)sender;
            _paused = state;
        }
    }
}
