/*
 * Window code-behind that lets the user drag a rectangle over live video frames and confirm it. It
 * keeps the selection twice: _rect in pixels of the displayed frame area, and _value as fractions
 * of that area. Mouse down and move update _rect, and ReCalcValue derives _value from it. The
 * mouse wheel scales _value and rebuilds _rect from it. Redraw sizes the rows and columns of
 * rectGrid so that objRect covers the selection. Setting Value flags the next unpaused frame to
 * rebuild the bitmap and reinitialize the display from _value.
 */
using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using Gardalor.GUI;

namespace PlateRecognition.Client.Configurator.Common
{
	/// <summary>
	/// Interaction logic for SizeSetterWindow.xaml
	/// </summary>
	public partial class SizeSetterWindow
	{
		private Rect _rect = new Rect (0, 0, 0, 0);
		/// <summary>
		/// Fractions of the display area, so a width of 0.5 means half the frame. Value exposes
		/// this rectangle.
		/// </summary>
		private Rect _value = new Rect (0, 0, 0, 0);
		private WriteableBitmap _wBmp;
		private bool _paused;
		private string _helpText;
		private string _closeDialogName;
		private readonly ICommand _playPauseCommand;
		private bool _isNeedShowRectValues = true;

		/// <summary>
		/// Значение - Эталонная высота и ширина
		/// </summary>
		public Rect Value
		{
			get => _value;
			set
			{
				_value = value;
				// Redraw here still uses the old pixel rectangle. The flag makes the next frame
				// call Initialize, which rescales _rect from the new _value.
				IsValueChange = true;
				Redraw ();
			}
		}

		public string CloseDialogName
		{
			get => _closeDialogName;
			set => _closeDialogName = value;
		}

		public string HelpText
		{
			get => _helpText;
			set => _helpText = value;
		}

		public bool IsNeedShowRectValues
		{
			get => _isNeedShowRectValues;
			set => _isNeedShowRectValues = value;
		}

		public bool IsValueChange;


		public SizeSetterWindow ()
		{
			InitializeComponent ();

			_playPauseCommand = new RelayCommand (PlayPauseStatusChange, o => true);
			// The window is its own data context, so XAML bindings reach PlayPauseCommand and the
			// other properties here.
			DataContext = this;
		}

		/// <summary>
		///     Первоначальная инициализация
		/// </summary>
		/// <param name="width">Ширина канала</param>
		/// <param name="height">Высота канала</param>
		/// <param name="initialValue">Эталонное значение область</param>
		public void Initialize (int width, int height, Rect initialValue)
		{
			// These lengths fix the display area. ReCalcValue divides by them and the wheel
			// handler multiplies by them.
			cdFrame.Width = new GridLength (width, GridUnitType.Pixel);
			rdFrame.Height = new GridLength (height, GridUnitType.Pixel);
			_value = initialValue;
			_rect = initialValue;
			// Scale turns fractions into pixels. At 640x480, the value (0.25, 0.5, 0.5, 0.25)
			// becomes (160, 240, 320, 120).
			_rect.Scale (width, height);
			Redraw ();
		}

		/// <summary>
		///     Поступление нового кадра
		/// </summary>
		/// <param name="width">Ширина</param>
		/// <param name="height">Высота</param>
		/// <param name="offset">Смещение</param>
		/// <param name="stride">Длина строки</param>
		/// <param name="pixels">Массив</param>
		/// <param name="bpp">Размер пикселя</param>
		public void OnNewFrameCame (int width, int height, int offset, int stride, byte[] pixels, int bpp)
		{
			if (!_paused)
			{
				// A new bitmap is made when the frame size changes or Value was set. The display
				// is then fixed at 640x480 whatever the frame size, and if no Value is pending the
				// selection is reset to empty.
				if (_wBmp == null || _wBmp.Width != width || _wBmp.Height != height || IsValueChange)
				{
					// создается битмап для создания изображения
					// параметры -- длина ширина, разрешение по Х и У и формат Bgr24
					_wBmp = new WriteableBitmap (width, height, 96, 96, System.Windows.Media.PixelFormats.Bgr24, null);
					Initialize (640, 480, IsValueChange ? _value : new Rect (0, 0, 0, 0));
					img.Source = _wBmp;
					IsValueChange = false;
				}
				// Битмап заполняется пикселями
				_wBmp.WritePixels (new Int32Rect (0, 0, width, height),
					pixels,
					stride, 0);
			}
		}

		private void Redraw ()
		{
			// A selection with both sizes zero hides the rectangle. A nonzero width or height
			// shows it.
			if (_value.Width > 0 || _value.Height > 0)
			{
				rectGrid.ColumnDefinitions[1].Width = new GridLength (_rect.X);
				rectGrid.ColumnDefinitions[2].Width = new GridLength (_rect.Width);
				// The outer column and row take the space left over, so the middle ones cover
				// exactly _rect. With 640 wide, X=160 and width 320, the columns are 160, 320 and
				// 160.
				rectGrid.ColumnDefinitions[3].Width = new GridLength (cdFrame.Width.Value - _rect.Right);
				rectGrid.RowDefinitions[1].Height = new GridLength (_rect.Y);
				rectGrid.RowDefinitions[2].Height = new GridLength (_rect.Height);
				rectGrid.RowDefinitions[3].Height = new GridLength (rdFrame.Height.Value - _rect.Bottom);
				// Sizes are shown as whole percentages of the frame, so 0.5 is shown as 50%.
				tbObjX.Text = $"{(_value.Width * 100):F0}%";
				tbObjY.Text = $"{(_value.Height * 100):F0}%";
				ShowExtend ();
			}
			else
			{
				HideExtend ();
			}
		}

		private void HideExtend ()
		{
			objRect.Visibility = Visibility.Hidden;
		}

		private void ShowExtend ()
		{
			if (objRect.Visibility != Visibility.Visible)
			{
				objRect.Visibility = Visibility.Visible;
			}
		}

		private bool _isExtending;
		private Point _startPoint;
		private Point _endPoint;

		private void ReCalcValue ()
		{
			// Min and Abs make dragging up or left still give a positive size. _value is then
			// _rect divided by the display size.
			_rect.X = Math.Min (_startPoint.X, _endPoint.X);
			_rect.Y = Math.Min (_startPoint.Y, _endPoint.Y);
			_rect.Width = Math.Abs (_startPoint.X - _endPoint.X);
			_rect.Height = Math.Abs (_startPoint.Y - _endPoint.Y);
			_value = _rect;
			_value.Scale (1 / cdFrame.Width.Value, 1 / rdFrame.Height.Value);
		}

		private void BkgrRectMouseUp (object sender, MouseButtonEventArgs e)
		{
			_isExtending = false;
		}

		private void BkgrRectMouseMove (object sender, MouseEventArgs e)
		{
			if (_isExtending)
			{
				var currentPosition = e.GetPosition (bkgrRect);
				// Clamping keeps the end point inside the background, so the selection never runs
				// past the frame.
				if (currentPosition.X < 0) currentPosition.X = 0;
				if (currentPosition.Y < 0) currentPosition.Y = 0;
				if (currentPosition.X > bkgrRect.ActualWidth) currentPosition.X = bkgrRect.ActualWidth;
				if (currentPosition.Y > bkgrRect.ActualHeight) currentPosition.Y = bkgrRect.ActualHeight;
				_endPoint = currentPosition;
				ReCalcValue ();
				Redraw ();
			}
		}

		private void BkgrRectMouseDown (object sender, MouseButtonEventArgs e)
		{
			_startPoint = e.GetPosition (bkgrRect);
			// The first rectangle has zero size, so it stays hidden until the mouse moves.
			if ((_startPoint.X >= 0) && (_startPoint.Y >= 0))
			{
				_endPoint = _startPoint;
				_isExtending = true;
				ReCalcValue ();
				Redraw ();
			}
		}

		private void RectGridMouseWheel (object sender, MouseWheelEventArgs e)
		{
			// Each wheel step changes the size by 1 percent of itself, growing no further than the
			// frame's edge; _rect follows, so the red rectangle changes with the percentages.
			if (e.Delta > 0)
			{
				_value.Height = Math.Min (_value.Height + (_value.Height / 100.0), 1.0 - _value.Y);
				_value.Width = Math.Min (_value.Width + (_value.Width / 100.0), 1.0 - _value.X);
				_rect = _value;
				_rect.Scale (cdFrame.Width.Value, rdFrame.Height.Value);
				Redraw ();
			}
			else
			{
				// Shrinking multiplies each size by 0.99 with no lower bound, and X and Y stay
				// put.
				_value.Height = _value.Height - (_value.Height / 100.0);
				_value.Width = _value.Width - (_value.Width / 100.0);
				_rect = _value;
				_rect.Scale (cdFrame.Width.Value, rdFrame.Height.Value);
				Redraw ();
			}
		}

		private void BtSubmitClick (object sender, RoutedEventArgs e)
		{
			// EnableClose is set before Close so that WindowClosing reports DialogResult true.
			// Closing the window any other way reports false.
			EnableClose = true;
			Close ();
		}

		private void WindowClosing (object sender, System.ComponentModel.CancelEventArgs e)
		{
			DialogResult = EnableClose;
		}

		/// <summary>
		///     Разрешение закрыть окно
		/// </summary>
		public bool EnableClose;

		/// <summary>
		///     Поставить на паузу
		/// </summary>
		/// <param name="sender"></param>
		private void PlayPauseStatusChange (object sender)
		{
			// The parameter must be a bool. True stops OnNewFrameCame from writing frames.
			var para = (bool) sender;
			_paused = para;
		}

		public ICommand PlayPauseCommand => _playPauseCommand;
	}
}
