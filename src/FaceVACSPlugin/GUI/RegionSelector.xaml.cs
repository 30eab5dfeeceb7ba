/*
 * Lets the user drag a rectangle over a video frame and holds it as a Rect in fractions of the
 * frame, from 0 to 1 on each axis. The frame is shown with its longer side at 480 pixels. Value is
 * scaled to that size to lay out a four-column, four-row grid around the selection and to show
 * percentage margins. Mouse down starts a drag, moves clamp the point to the background and
 * recompute Value, mouse up ends the drag, and Select closes the window with a true dialog result.
 */
using System.Windows;
using System.Windows.Input;
using System.Windows.Media.Imaging;

namespace FaceVACSPlugin.GUI
{
	/// <summary>
	/// Interaction logic for RegionSelector.xaml
	/// </summary>
	public partial class RegionSelector : Window
	{
		#region Public members

		/// <summary>
		/// Defaults to the whole frame.
		/// </summary>
		private Rect value = new Rect(0, 0, 1, 1);
		public Rect Value
		{
			get { return value; }
			set
			{
				this.value = value;
				Redraw();
			}
		}

		#endregion
		#region Private members

		private WriteableBitmap wBmp = null;
		/// <summary>
		/// Selection in display pixels, derived from value and the frame size.
		/// </summary>
		private Rect rect = new Rect(0, 0, 0, 0);
		private bool isExtending = false;
		private Point startPoint;
		private Point endPoint;

		#endregion
		#region Ctors

		public RegionSelector()
		{
			InitializeComponent();
		}

		#endregion
		#region Common public methods

		public void SetCurrentFrame(BitmapSource bmp)
		{
			// Размеры контейнерного окна выставляются так:
			// 1) большая сторона изображения - 480 пикселей,
			// 2) меньшая сторона окна - размер с сохранением пропорций.
			int width = 0;
			int height = 0;
			if (bmp.PixelWidth >= bmp.PixelHeight)
			{
				width = 480;
				// Integer math truncates the shorter side. A 1920x1080 frame gives 480x270, and a
				// 1080x1920 frame gives 270x480.
				height = width * bmp.PixelHeight / bmp.PixelWidth;
			}
			else
			{
				height = 480;
				width = height * bmp.PixelWidth / bmp.PixelHeight;
			}
			cdFrame.Width = new GridLength(width, GridUnitType.Pixel);
			rdFrame.Height = new GridLength(height, GridUnitType.Pixel);
			img.Source = bmp;
			Redraw();
		}

		public void SetCurrentFrame(byte[] pixels, int width, int height, int stride)
		{
			// The bitmap and layout are rebuilt only when the frame size changes; otherwise the
			// pixels are written into the existing bitmap. WriteableBitmap.Width is in
			// device-independent units, which equal pixels at 96 DPI.
			if (wBmp == null || wBmp.Width != width || wBmp.Height != height)
			{
				// Размеры контейнерного окна выставляются так:
				// 1) большая сторона изображения - 480 пикселей,
				// 2) меньшая сторона окна - размер с сохранением пропорций.
				int w = 0;
				int h = 0;
				if (width >= height)
				{
					w = 480;
					h = w * height / width;
				}
				else
				{
					h = 480;
					w = h * width / height;
				}
				cdFrame.Width = new GridLength(w, GridUnitType.Pixel);
				rdFrame.Height = new GridLength(h, GridUnitType.Pixel);
				wBmp = new WriteableBitmap(width, height, 96, 96, System.Windows.Media.PixelFormats.Bgr24, null);
				img.Source = wBmp;
				Redraw();
			}
			// pixels must hold Bgr24 data with at least height rows of stride bytes.
			wBmp.WritePixels(new Int32Rect(0, 0, width, height), pixels, stride, 0);
		}

		#endregion
		#region Private methods

		private void Redraw()
		{
			// Hidden only when width and height are both non-positive, so a zero-height selection
			// that has width is still drawn.
			if (value.Width <= 0 && value.Height <= 0)
			{
				HideExtend();
			}
			else
			{
				// Example: value (0.25, 0.1, 0.5, 0.5) in a 480x270 frame gives rect (120, 27,
				// 240, 135). The grid columns become 120, 240 and 120, and the rows 27, 135 and
				// 108.
				rect = new Rect(value.Left * cdFrame.Width.Value, value.Top * rdFrame.Height.Value, value.Width * cdFrame.Width.Value, value.Height * rdFrame.Height.Value);
				rectGrid.ColumnDefinitions[1].Width = new GridLength(rect.X);
				rectGrid.ColumnDefinitions[2].Width = new GridLength(rect.Width);
				// When the rect passes the frame edge, the trailing column or row gets zero
				// instead of a negative length, which GridLength would reject.
				if (cdFrame.Width.Value < rect.Right)
					rectGrid.ColumnDefinitions[3].Width = new GridLength(0);
				else
					rectGrid.ColumnDefinitions[3].Width = new GridLength(cdFrame.Width.Value - rect.Right);
				rectGrid.RowDefinitions[1].Height = new GridLength(rect.Y);
				rectGrid.RowDefinitions[2].Height = new GridLength(rect.Height);
				if (rdFrame.Height.Value < rect.Bottom)
					rectGrid.RowDefinitions[3].Height = new GridLength(0);
				else
					rectGrid.RowDefinitions[3].Height = new GridLength(rdFrame.Height.Value - rect.Bottom);
				tbObjX.Text = string.Format("{0:F0}%", value.Width * 100.0);
				tbLeftX.Text = string.Format("{0:F0}%", value.X * 100.0);
				// The right and bottom labels show the margin that remains beyond the selection.
				tbRightX.Text = string.Format("{0:F0}%", (1 - value.Right) * 100.0);
				tbObjY.Text = string.Format("{0:F0}%", value.Height * 100.0);
				tbTopY.Text = string.Format("{0:F0}%", value.Y * 100.0);
				tbBottomY.Text = string.Format("{0:F0}%", (1 - value.Bottom) * 100.0);
				ShowExtend();
			}
		}

		private void HideExtend()
		{
			objRect.Visibility = System.Windows.Visibility.Hidden;
		}

		private void ShowExtend()
		{
			if (objRect.Visibility != System.Windows.Visibility.Visible)
				objRect.Visibility = System.Windows.Visibility.Visible;
		}

		private void ReCalcValue()
		{
			// Normalizes the drag so that dragging up or left still yields a positive rect. The
			// result is then divided by the frame size to get fractions.
			rect.X = System.Math.Min(startPoint.X, endPoint.X);
			rect.Y = System.Math.Min(startPoint.Y, endPoint.Y);
			rect.Width = System.Math.Abs(startPoint.X - endPoint.X);
			rect.Height = System.Math.Abs(startPoint.Y - endPoint.Y);
			value = rect;
			value.Scale(1 / cdFrame.Width.Value, 1 / rdFrame.Height.Value);
		}

		#endregion
		#region GUI event handlers

		private void bkgrRect_MouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
		{
			startPoint = e.GetPosition(bkgrRect);
			// Presses with a negative position relative to the background are ignored.
			if (startPoint.X < 0 || startPoint.Y < 0)
				return;
			endPoint = startPoint;
			isExtending = true;
			ReCalcValue();
			Redraw();
		}

		private void bkgrRect_MouseMove(object sender, System.Windows.Input.MouseEventArgs e)
		{
			if (!isExtending)
				return;
			Point p = e.GetPosition(bkgrRect);
			// Clamping keeps the end point within the background, so Value stays within 0 to 1 as
			// long as the background matches the frame size.
			if (p.X < 0)
				p.X = 0;
			if (p.Y < 0)
				p.Y = 0;
			if (p.X > bkgrRect.ActualWidth)
				p.X = bkgrRect.ActualWidth;
			if (p.Y > bkgrRect.ActualHeight)
				p.Y = bkgrRect.ActualHeight;
			endPoint = p;
			ReCalcValue();
			Redraw();
		}

		private void bkgrRect_MouseUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
		{
			isExtending = false;
		}

		private void bSelect_Click(object sender, RoutedEventArgs e)
		{
			try
			{
				// Setting DialogResult throws if the window was not opened with ShowDialog. That
				// exception is swallowed, and the window closes either way.
				this.DialogResult = true;
			}
			catch { }
			this.Close();
		}

		#endregion
	}
}
