/*
 * Lets the user drag a rectangle over a displayed frame and keeps it as Value, a Rect in fractions
 * of the frame size. A frame comes either as a BitmapSource or as raw Bgr24 pixels written into a
 * reused WriteableBitmap, and the display is sized so its longer side is 480 pixels. Mouse down
 * starts a drag, mouse move updates the end point, ReCalcValue turns the pixel rectangle into
 * fractions, and Redraw lays out the grid and percent labels; mouse up ends the drag. The select
 * button sets DialogResult and closes the window.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using FaceRecognition.Common;

namespace FaceRecognition.Client.Common
{
    public partial class RegionSelector
    {
        /// <summary>
        /// Setting Value lays the selection out again straight away; the value is in fractions of
        /// the frame, not pixels.
        /// </summary>
        public Rect Value
        {
			get { return _value; }
			set { _value = value; Redraw(); }
        }

        private WriteableBitmap _wBmp;
        /// <summary>
        /// The selection in display pixels, kept in step with _value by Redraw and ReCalcValue.
        /// </summary>
        private Rect _rect = new Rect(0, 0, 0, 0);
        private bool _isExtending;
        /// <summary>
        /// The default 0,0,1,1 selects the whole frame.
        /// </summary>
        private Rect _value = new Rect(0, 0, 1, 1);
        private Point _startPoint;
        private Point _endPoint;

        public RegionSelector()
        {
            InitializeComponent();
        }

	    /// <summary>
	    /// The longer side becomes 480 and the other scales with integer division, e.g. 1920x1080
	    /// gives 480x270 and 1080x1920 gives 270x480.
	    /// </summary>
	    public void SetCurrentFrame(BitmapSource bmp)
	    {
		    int w, h;
		    if (bmp.PixelWidth >= bmp.PixelHeight)
		    {
			    w = 480;
			    h = w*bmp.PixelHeight/bmp.PixelWidth;
		    }
		    else
		    {
			    h = 480;
			    w = h*bmp.PixelWidth/bmp.PixelHeight;
		    }

		    CdFrame.Width = new GridLength(w, GridUnitType.Pixel);
		    RdFrame.Height = new GridLength(h, GridUnitType.Pixel);

		    Img.Source = bmp;

            Redraw();
	    }

		private void Redraw()
		{
			// The selection is hidden only when neither width nor height is positive, as right
			// after a click before the mouse moves.
			if (_value.Width > 0 || _value.Height > 0)
			{
				// Fractions times display size, e.g. Value 0.25,0.1,0.5,0.5 on a 480x270 frame
				// gives a pixel rect of 120,27,240,135.
				_rect = new Rect(_value.Left * CdFrame.Width.Value, _value.Top * RdFrame.Height.Value, 
							_value.Width * CdFrame.Width.Value, _value.Height * RdFrame.Height.Value);

				// Column 1 is the left margin, column 2 the selection and column 3 the rest; with
				// the example above they get 120, 240 and 120.
				RectGrid.ColumnDefinitions[1].Width = new GridLength(_rect.X);
				RectGrid.ColumnDefinitions[2].Width = new GridLength(_rect.Width);
				// When the selection reaches past the right edge the last column is set to 0
				// rather than a negative width; rows below get the same treatment.
				if (CdFrame.Width.Value < _rect.Right)
				{
					RectGrid.ColumnDefinitions[3].Width = new GridLength(0.0);
				}
				else
				{
					RectGrid.ColumnDefinitions[3].Width = new GridLength(CdFrame.Width.Value - _rect.Right);
				}

				RectGrid.RowDefinitions[1].Height = new GridLength(_rect.Y);
				RectGrid.RowDefinitions[2].Height = new GridLength(_rect.Height);
                if (RdFrame.Height.Value < _rect.Bottom)
                {
                    RectGrid.RowDefinitions[3].Height = new GridLength(0.0);
                }
                else
                {
                    RectGrid.RowDefinitions[3].Height = new GridLength(RdFrame.Height.Value - _rect.Bottom);
                }

				// Labels show the selection size and its margins as whole percents, e.g. 50%, 25%
				// and 25% across.
				TbObjX.Text = string.Format("{0:F0}%", _value.Width*100.0);
				TbLeftX.Text = string.Format("{0:F0}%", _value.X * 100.0);
				TbRightX.Text = string.Format("{0:F0}%", (1.0 - _value.Right) * 100.0);

				TbObjY.Text = string.Format("{0:F0}%", _value.Height*100.0);
				TbTopY.Text = string.Format("{0:F0}%", _value.Y * 100.0);
				TbBottomY.Text = string.Format("{0:F0}%", (1.0 - _value.Bottom) * 100.0);

			    ShowExtend();
			}
			else
			{
			    HideExtend();
			}
		}

		/// <summary>
		/// The bitmap and layout are rebuilt only when the incoming size differs from the current
		/// bitmap by more than 0.01; otherwise the new pixels just overwrite the existing bitmap.
		/// Pixels must be Bgr24 with the given stride.
		/// </summary>
		public void SetCurrentFrame(byte[] pixels, int width, int height, int stride)
        {
            if (_wBmp == null || Math.Abs(_wBmp.Width - width) > 0.01 || Math.Abs(_wBmp.Height - height) > 0.01)
            {
                int w, h;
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

                CdFrame.Width = new GridLength(w, GridUnitType.Pixel);
                RdFrame.Height = new GridLength(h, GridUnitType.Pixel);

                _wBmp = new WriteableBitmap(width, height, 96, 96, PixelFormats.Bgr24, null);
                Img.Source = _wBmp;

                Redraw();
            }
            _wBmp.WritePixels(new Int32Rect(0, 0, width, height), pixels, stride, 0);
		}

		private void HideExtend()
		{
		    ObjRect.Visibility = Visibility.Collapsed;
		}

		private void ShowExtend()
		{
		    // Visibility is assigned only when it changes.
		    if (ObjRect.Visibility != Visibility.Visible)
		    {
		        ObjRect.Visibility = Visibility.Visible;
		    }
		}

		private void ReCalcValue()
		{
			// Taking min and abs makes a drag in any direction give a rectangle with non-negative
			// width and height.
			_rect.X = Math.Min(_startPoint.X, _endPoint.X);
			_rect.Y = Math.Min(_startPoint.Y, _endPoint.Y);
			_rect.Width = Math.Abs(_startPoint.X - _endPoint.X);
			_rect.Height = Math.Abs(_startPoint.Y - _endPoint.Y);

			_value = _rect;
			// Dividing by the display size turns pixels into fractions, e.g. 120,27,240,135 on
			// 480x270 gives 0.25,0.1,0.5,0.5.
			_value.Scale(1.0 / CdFrame.Width.Value, 1.0 / RdFrame.Height.Value);
		}

		private void BkgrRectMouseDown(object sender, MouseButtonEventArgs e)
		{
			_startPoint = e.GetPosition(BkgrRect);
			// A press at negative coordinates relative to BkgrRect is ignored and starts no drag.
			if (_startPoint.X < 0 || _startPoint.Y < 0)
				return;

			// Start and end are the same point, so the first recalculation gives a zero-size
			// selection that Redraw hides.
			_endPoint = _startPoint;
		    _isExtending = true;

            ReCalcValue();
            Redraw();
		}

		private void BkgrRectMouseMove(object sender, MouseEventArgs e)
		{
			if (!_isExtending)
				return;

            var point = e.GetPosition(BkgrRect);
		    // The end point is clamped to BkgrRect's laid-out size so dragging outside the control
		    // cannot push the selection beyond it.
		    if (point.X < 0)
		        point.X = 0;
		    if (point.Y < 0)
		        point.Y = 0;
		    if (point.X > BkgrRect.ActualWidth)
		        point.X = BkgrRect.ActualWidth;
		    if (point.Y > BkgrRect.ActualHeight)
		        point.Y = BkgrRect.ActualHeight;			
            _endPoint = point;
            
            ReCalcValue();
            Redraw();
		}

		private void BkgrRectMouseUp(object sender, MouseButtonEventArgs e)
		{
			_isExtending = false;
		}

		private void BSelectClick(object sender, RoutedEventArgs e)
		{
		    // WPF throws when DialogResult is set on a window not shown with ShowDialog; the
		    // exception is ignored so Close still runs.
		    try
		    {
		        DialogResult = true;
            }
            catch (Exception)
            {
            }
			Close();
		}
	}
}
