/*
 * Lets the user draw, remove and save rectangular zones over a live video frame shown on a 640x480
 * canvas. Frames pushed in through OnNewFrameCame are copied into a WriteableBitmap unless
 * playback is paused through PlayPauseCommand. Zones are kept as rectangles in fractions of the
 * canvas size: setting ValueZones turns them into bordered overlays with a close button, and a
 * left-button drag (down, move, up) adds new overlays of the same shape. Submitting reads every
 * Border on the canvas back into fractions clipped to the canvas, refills the zone list in place
 * and closes with DialogResult true, while any other way of closing gives false.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;
using System.Windows.Shapes;
using Gardalor.GUI;
using GUISDK.Controls;
using GUISDK.Themes;

namespace PlateRecognition.Client.Configurator.Common
{
    using Image = System.Windows.Controls.Image;

    /// <summary>
    /// Логика взаимодействия для PaZoneEditor.xaml
    /// </summary>
    public partial class PaZoneEditorWindow : Window
    {
        private WriteableBitmap _wBmp;
        /// <summary>
        /// Start point of the current drag in canvas coordinates, set on button down and used as
        /// the fixed corner while moving and on release.
        /// </summary>
        private readonly Element _current = new Element();
        /// <summary>
        /// When true, incoming frames are dropped and the last picture stays on screen.
        /// </summary>
        private bool _paused; 
        private readonly Brush _blueBrush;
        /// <summary>
        /// Rubber-band preview shown while dragging; it is null when no drag is active, which is
        /// how the move handler knows whether to resize anything.
        /// </summary>
        private Border _tempBorder;
        /// <summary>
        /// Set only by the submit button; WindowClosing turns it into DialogResult, so closing by
        /// any other path reports false.
        /// </summary>
        private bool _enableClose;
        /// <summary>
        /// Zones as fractions of the canvas size. The getter hands out this same instance and
        /// SaveChanges clears and refills it, so a caller holding the reference sees the saved
        /// zones.
        /// </summary>
        private List<Rect> _zones = new List<Rect>(20);
        private UIElement _source;
        private readonly ICommand _playPauseCommand;

        public ICommand PlayPauseCommand
        {
            get { return _playPauseCommand; }
        }

        /// <summary>
        /// Setting null gives an empty list. The canvas is fixed at 640x480 before drawing, so
        /// Rect(0.25, 0.5, 0.5, 0.25) becomes a 320x120 border placed at (160, 240).
        /// </summary>
        public List<Rect> ValueZones
        {
            get
            {
                return _zones;
            }
            set
            {
                _zones = value ?? new List<Rect>(20);

                canvas.Width = 640;
                canvas.Height = 480;
                DrawZones(640, 480);
            }
        }

        public PaZoneEditorWindow()
        {
            InitializeComponent();

            // The command parameter goes to PlayPauseStatusChange, which unboxes it as bool, so
            // the bound control must pass a bool.
            _playPauseCommand = new RelayCommand(PlayPauseStatusChange, o => true);

            // XAML bindings such as PlayPauseCommand resolve against the window itself.
            DataContext = this;
            _blueBrush = StyleDictionary.BlueBrush;
        }

        /// <summary>
        /// The bitmap is Bgr24, so pixels must hold rows of stride bytes with 3 bytes per pixel;
        /// offset and bpp are not read. The display stays 640x480 whatever the frame size, and
        /// WritePixels has to run on the thread that owns the bitmap.
        /// </summary>
        public void OnNewFrameCame(int width, int height, int offset, int stride, byte[] pixels, int bpp)
        {
            if (!_paused)
            {
                // Width and Height are doubles, so a small tolerance is used; the bitmap is
                // rebuilt only for the first frame or a size change, and that first frame also
                // hides the no-connection text.
                if (_wBmp == null || Math.Abs(_wBmp.Width - width) > 0.001 || Math.Abs(_wBmp.Height - height) > 0.001)
                {
                    _wBmp = new WriteableBitmap(width, height, 96, 96, PixelFormats.Bgr24, null);
                    frameRender3.Width = 640;
                    frameRender3.Height = 480;
                    frameRender3.Source = _wBmp;
                    TextBlockNoConnection.Visibility = Visibility.Collapsed;            
                }
                _wBmp.WritePixels(new Int32Rect(0, 0, width, height), pixels, stride, 0);
            }
        }

        /// <summary>
        /// Removes every Border child and redraws one overlay per zone; non-Border children of the
        /// canvas are left in place, so repeated calls do not stack overlays.
        /// </summary>
        private void DrawZones(int width, int height)
        {
            // Borders are gathered first because removing while indexing Children would shift
            // later items and skip some of them.
            var res = new List<Border>();

            for (int i = 0; i < canvas.Children.Count; i++)
            {
                var border = canvas.Children[i] as Border;
                if (border != null)
                {
                    res.Add(border);
                }
            }

            foreach (var item in res)
            {
                canvas.Children.Remove(item);
            }

            // Each fraction is scaled by the given pixel size to place and size its overlay.
            foreach (var item in _zones)
            {
                var border = new Border
                {
                    Width = item.Width*width,
                    Height = item.Height*height,
                    BorderThickness = new Thickness(1),
                    BorderBrush = _blueBrush
                };

                var grid = new Grid();
                border.Child = grid;

                var rect =
                    new Rectangle
                    {
                        Fill = _blueBrush,
                        Opacity = 0.1,
                        Stroke = _blueBrush,
                        StrokeThickness = 2
                    };

                grid.Children.Add(rect);

                var button =
                new Button
                {
                    Width = 15,
                    Height = 15
                };

                var imgClose = new Image
                {
                    Source = (ImageSource)this.FindResource("img_close")
                };

                button.Content = imgClose;

                button.HorizontalAlignment = HorizontalAlignment.Right;
                button.VerticalAlignment = VerticalAlignment.Top;

                // The Tag ties the close button to its own overlay, so RemoveBtnClick knows which
                // border to take off the canvas.
                button.Tag = border;
                button.Click += RemoveBtnClick;

                grid.Children.Add(button);

                Canvas.SetLeft(border, item.Left * width);
                Canvas.SetTop(border, item.Top * height);

                canvas.Children.Add(border);
            }
        }

        /// <summary>
        /// Only the canvas changes here; the zone list keeps the removed zone until SaveChanges
        /// rebuilds it, so a removal lasts only if the user submits.
        /// </summary>
        private void RemoveBtnClick(object sender, RoutedEventArgs e)
        {
            canvas.Children.Remove(((FrameworkElement)sender).Tag as UIElement);

            if(sender != null)
            {
                ((Button)sender).Content = null;
                (sender as Button).Click -= RemoveBtnClick;
            }
        }

        private void BtSubmitClick(object sender, RoutedEventArgs e)
        {
            // The flag must be set before Close, because Close raises Closing at once and
            // WindowClosing reads it there.
            _enableClose = true;

            SaveChanges();

            Close();
        }

        /// <summary>
        /// Rebuilds the zone list from whatever Borders are on the canvas, so zones loaded, drawn
        /// and removed all end up reflected.
        /// </summary>
        private void SaveChanges()
        {
            var res = new List<Border>();

            for (int i = 0; i < canvas.Children.Count; i++)
            {
                var border = canvas.Children[i] as Border;
                if(border != null)
                {
                    res.Add(border);
                }
            }

            _zones.Clear();

            foreach (var border in res)
            {
                // трансформированный результат
                var rect = border.RenderTransform.TransformBounds(new Rect(Canvas.GetLeft(border), Canvas.GetTop(border),
                        border.Width, border.Height));

                // Each axis is clipped to the canvas. With a 640 wide canvas, X = -10 and width 50
                // give left 0 and width 40; X = 600 and width 80 give Right 680, so the width
                // becomes 40.
                double left;
                double top;
                double width;
                double height;

                if (rect.X < 0)
                {
                    left = 0;
                    width = rect.Width + rect.X;
                }
                else if (rect.Right > canvas.Width)
                {
                    left = rect.X;
                    width = rect.Width - (rect.Right - canvas.Width);
                }
                else
                {
                    left = rect.X;
                    width = rect.Width;
                }

                if (rect.Y < 0)
                {
                    top = 0;
                    height = rect.Height + rect.Y;
                }
                else if (rect.Bottom > canvas.Height)
                {
                    top = rect.Y;
                    height = rect.Height - (rect.Bottom - canvas.Height);
                }
                else
                {
                    top = rect.Y;
                    height = rect.Height;
                }

                // Pixels are divided by the canvas size to return to fractions, e.g. left 160 and
                // width 320 on 640 give 0.25 and 0.5.
                var value = new Rect(left / canvas.Width, top / canvas.Height, 
                    width / canvas.Width, height / canvas.Height);

                _zones.Add(value);
            }
            
        }

        /// <summary>
        /// Cancel is never set, so the window always closes; only the result varies.
        /// </summary>
        private void WindowClosing(object sender, CancelEventArgs e)
        {
            DialogResult = _enableClose;
        }

        /// <summary>
        /// The argument is the command parameter, not an event source; unboxing a null or non-bool
        /// value throws.
        /// </summary>
        private void PlayPauseStatusChange(object sender)
        {
            bool arg = (bool)sender;
            _paused = arg;
        }
        
        /// <summary>
        /// Acts only while the left button is held and a preview exists. The pointer is clamped to
        /// the laid-out canvas, then the preview spans from the start point to the pointer in
        /// either direction: start (100,100) and pointer (60,150) give left 60, width 40, top 100,
        /// height 50.
        /// </summary>
        private void PaZoneEditorWindow_OnMouseMove(object sender, MouseEventArgs e)
        {
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                var x = Mouse.GetPosition(canvas).X;
                var y = Mouse.GetPosition(canvas).Y;

                if (_tempBorder != null)
                {
                    if (x < 0)
                    {
                        x = 0;
                    }

                    if (y < 0)
                    {
                        y = 0;
                    }

                    if (x > canvas.ActualWidth)
                    {
                        x = canvas.ActualWidth;
                    }

                    if (y > canvas.ActualHeight)
                    {
                        y = canvas.ActualHeight;
                    }

                    if (x >= _current.X)
                    {
                        Canvas.SetLeft(_tempBorder, _current.X);
                        _tempBorder.Width = Math.Abs(x - _current.X);
                    }
                    else
                    {
                        Canvas.SetLeft(_tempBorder, x);
                        _tempBorder.Width = Math.Abs(x - _current.X);
                    }

                    if (y >= _current.Y)
                    {
                        Canvas.SetTop(_tempBorder, _current.Y);
                        _tempBorder.Height = Math.Abs(y - _current.Y);
                    }
                    else
                    {
                        Canvas.SetTop(_tempBorder, y);
                        _tempBorder.Height = Math.Abs(y - _current.Y);
                    }
                }
            }
        }

        /// <summary>
        /// Capture is released and the preview removed before the final rectangle is measured from
        /// the clamped release point.
        /// </summary>
        private void PaZoneEditorWindow_OnMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            Mouse.Capture(null);
            OnMouseLeftButtonUp(e);

            if (_tempBorder != null)
            {
                canvas.Children.Remove(_tempBorder);
                _tempBorder = null;
            }

            var mouseX = Mouse.GetPosition(canvas).X;
            var mouseY = Mouse.GetPosition(canvas).Y;

            if (mouseX < 0)
            {
                mouseX = 0;
            }

            if (mouseY < 0)
            {
                mouseY = 0;
            }

            if (mouseX > canvas.ActualWidth)
            {
                mouseX = canvas.ActualWidth;
            }

            if (mouseY > canvas.ActualHeight)
            {
                mouseY = canvas.ActualHeight;
            }

            var width = Math.Abs(mouseX - _current.X);
            var height = Math.Abs(mouseY - _current.Y);

            // Drags under 20 pixels on either axis add nothing, e.g. (100,100) to (115,300) is 15
            // wide and is dropped.
            if (width < 20 || height < 20)
            {
                return;
            }

            // Built the same way as the overlays in DrawZones, so SaveChanges and RemoveBtnClick
            // treat drawn and loaded zones alike.
            var border = new Border
            {
                Width = width,
                Height = height,
                BorderThickness = new Thickness(1),
                BorderBrush = _blueBrush
            };

            var grid = new Grid();
            border.Child = grid;

            var rect =
                new Rectangle
                {
                    Fill = _blueBrush,
                    Opacity = 0.1,
                    Stroke = _blueBrush,
                    StrokeThickness = 2
                };

            grid.Children.Add(rect);

            var button =
                new Button
                {
                    Width = 15,
                    Height = 15
                };

            var imgClose = new Image
            {
                Source = (ImageSource)this.FindResource("img_close")
            };

            button.Content = imgClose;

            button.HorizontalAlignment = HorizontalAlignment.Right;
            button.VerticalAlignment = VerticalAlignment.Top;

            button.Tag = border;
            button.Click += RemoveBtnClick;

            grid.Children.Add(button);


            // Same corner handling as in the move handler, so the rectangle is right whichever way
            // the user dragged.
            if (mouseX >= _current.X)
            {
                Canvas.SetLeft(border, _current.X);
                border.Width = Math.Abs(mouseX - _current.X);
            }
            else
            {
                Canvas.SetLeft(border, mouseX);
                border.Width = Math.Abs(mouseX - _current.X);
            }

            if (mouseY >= _current.Y)
            {
                Canvas.SetTop(border, _current.Y);
                border.Height = Math.Abs(mouseY - _current.Y);
            }
            else
            {
                Canvas.SetTop(border, mouseY);
                border.Height = Math.Abs(mouseY - _current.Y);
            }

            canvas.Children.Add(border);

            // The cursor goes back to an arrow only after a zone is actually added; a drag that is
            // too small returns before this line.
            canvas.Cursor = Cursors.Arrow;
        }

        /// <summary>
        /// Records the start point clamped to the canvas and captures the mouse to the sender, so
        /// move and up events keep arriving when the pointer leaves the canvas; their clamping
        /// depends on that.
        /// </summary>
        private void PaZoneEditorWindow_OnMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            OnMouseLeftButtonDown(e);

            _current.X = Mouse.GetPosition(canvas).X;
            _current.Y = Mouse.GetPosition(canvas).Y;

            // The sender is cast directly, so a sender that is not a UIElement throws here.
            _source = (UIElement)sender;
            Mouse.Capture(_source);

            if (_current.X < 0)
            {
                _current.X = 0;
            }

            if (_current.Y < 0)
            {
                _current.Y = 0;
            }

            if (_current.X > canvas.ActualWidth)
            {
                _current.X = canvas.ActualWidth;
            }

            if (_current.Y > canvas.ActualHeight)
            {
                _current.Y = canvas.ActualHeight;
            }

            // The preview starts at size 0 with MinWidth and MinHeight 1, so it is visible as soon
            // as the button goes down.
            _tempBorder = new Border
            {
                Width = 0,
                Height = 0,
                MinHeight = 1,
                MinWidth = 1,
                BorderThickness = new Thickness(1),
                BorderBrush = _blueBrush
            };

            var grid = new Grid();
            _tempBorder.Child = grid;
            

            var rect =
                new Rectangle
                {
                    Fill = _blueBrush,
                    Opacity = 0.1,
                    Stroke = _blueBrush,
                    StrokeThickness = 2
                };

            grid.Children.Add(rect);

            Canvas.SetTop(_tempBorder, _current.Y);
            Canvas.SetLeft(_tempBorder, _current.X);
            canvas.Children.Add(_tempBorder);
        }
    }
}
