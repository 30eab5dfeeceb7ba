/*
 * Keeps the last 30 motion rows, each _columnCount values wide, with their timestamps and
 * inter-sample intervals in milliseconds. AddSample stores the raw row, then filters the previous
 * raw row against its two neighbours and appends the result to the heatmap, so heatmap rows lag
 * raw rows by one sample. Once full, timestamps and intervals shift left and the newest raw and
 * heatmap rows are written at index 29 after a utility call. RenderHeatmap draws the heatmap below
 * a resized image and saves it as a bitmap.
 */
using System;
using System.Drawing.Drawing2D;
using Gardalor;
using System.Windows;
namespace Alrelin.ZalraRo.ClusterTracking {
	public class MotionHeatmap {	
		double[,] _heatmap;
		double[,] _rawRows;									
		readonly DateTime[] _timestamps;
		readonly double[] _intervals;
		readonly int _columnCount;
		int _count;
		public double[,] Heatmap {get {return _heatmap;}}
		public int SampleCount{get{return _count;}}
		public int Capacity{get{return 30;}}
		public MotionHeatmap(int columnCount) {
			_columnCount = columnCount;						
			_heatmap= new double[30,_columnCount];
			_rawRows= new double[30,_columnCount];
			_timestamps= new DateTime[30];
			_intervals = new double[30];
			_count = 0;			
		}
		public int AddSample(double[] row, DateTime time, ImageData image) {
			StoreTimestamp(time);
			// Must follow StoreTimestamp, which has already placed the new time the interval is
			// measured against.
			UpdateIntervals();
			if (_count == 30) {
				ImageProcessingUtilities._0VGGAFB9nHydV3x34qeuu5y964G(ref _rawRows, _columnCount, 30);
				// _count is 30 here, so the new row is written at index 29.
				CopyRow(_rawRows, _count-1, row);
			} else CopyRow(_rawRows, _count, row);
			row = FilterRow(_rawRows);
			if (_count == 30) ShiftHeatmap();
			// When full, ShiftHeatmap has lowered _count to 29, so this writes row 29 and the
			// increment restores 30, the largest value AddSample returns.
			CopyRow(_heatmap, _count, row);			
			_count++;
			return _count;
		}
		void UpdateIntervals() {
			if (_count == 0) _intervals[0] = 0;
			else if (_count == 30) {
				Array.Copy(_intervals, 1, _intervals, 0, 29);
				_intervals[29] = GetIntervalMs(_timestamps[29], _timestamps[28]);
			} else _intervals[_count] = GetIntervalMs(_timestamps[_count], _timestamps[_count-1]);			
		}
		double GetIntervalMs(DateTime later, DateTime earlier) {return (later-earlier).TotalMilliseconds;}
		void StoreTimestamp(DateTime time) {
			if (_count < 30) {
				_timestamps[_count]=time;
			} else {
				Array.Copy(_timestamps, 1, _timestamps, 0, 29);
				_timestamps[29] = time;
			}
		}
		void ShiftHeatmap() {
			ImageProcessingUtilities._0VGGAFB9nHydV3x34qeuu5y964G(ref _heatmap, _columnCount, 30);
			_count--;
		}
		/// <summary>
		/// Copies _columnCount doubles (8 bytes each) into the row-major array; row must hold at
		/// least that many elements.
		/// </summary>
		void CopyRow(double[,] target, int rowIndex, double[] row) {Buffer.BlockCopy(row, 0, target, rowIndex*_columnCount*8, _columnCount*8);}
		double[] FilterRow(double[,] a) {
			int c = a.GetLength(1);
			var s = new double[c];
			int d = _count;
			// d is the index of the newest raw row; e, the row before it, is filtered using rows
			// e−1 and e+1.
			if (d == a.GetLength(0)) d--;
			int e = d - 1;
			// With fewer than three stored rows the result is all zeros.
			if (e >= 1) {
				for (int h=0; h<c; h++) {
					double i = 0;
					for (int j=-1; j<=1; j++) {
						if (j!=0) i+= a[e+j,h];
					}
					// A value is zeroed when its neighbours' sum has the opposite sign: neighbours
					// 2 and 1 with centre −4 give 3·−4 < 0, so 0; a zero sum keeps the value.
					if (i * a[e,h] < 0) s[h]=0; else s[h] = a[e,h];
				}
			}
			return s;
		}
		public void RenderHeatmap(ImageData a, int b, GridCell c) {
			int scale = 2;									
			int w = Heatmap.GetLength(1)*scale, h = Heatmap.GetLength(0)*scale;
			// Height keeps the image's aspect ratio at width w; heatmap cells are drawn below it
			// starting at y = h1.
			int h1 = (int)((double)(a.Size.Height * w) / a.Size.Width);
			ImageData aImage = ImageResizer._APdOQnicD3T03cCdKBUk1QHAwXO(a, new System.Drawing.Size(w, h1), IppScaleQuality.NearestNeighbour);			
			using (System.Drawing.Bitmap bitmap = BitmapFactory._ccj8a5gEWoaCvzVpayKiT17IUhS(aImage.Size.Width, aImage.Size.Height, aImage.Data, 1, h))
			using (System.Drawing.Graphics graph = System.Drawing.Graphics.FromImage(bitmap)) {
				for (int j=0; j< Heatmap.GetLength(0); j++) {
					for (int i=0; i<Heatmap.GetLength(1); i++) {
						double val = Heatmap[j,i];
						if (val > 10) val = 10;
						if (val < -10) val = -10;					
						var col = System.Drawing.Color.White;
						// Values are clamped to ±10; negatives fade toward blue, positives toward
						// red, e.g. 5 gives (255,128,128) and −10 pure blue.
						if (val < 0) col= System.Drawing.Color.FromArgb(255, 255 + (int)(val * 255 / 10), 255 + (int)(val * 255 / 10), 255);
						if (val >= 0) col = System.Drawing.Color.FromArgb(255, 255, 255 - (int)(val * 255 / 10), 255 - (int)(val * 255 / 10));						
						using (var cellBrush = new System.Drawing.SolidBrush(col)) graph.FillRectangle(cellBrush, i * scale, j * scale+h1, scale, scale);
					}
				}
				using (var font = new System.Drawing.Font("Arial", 7))
				using (var textBrush = new System.Drawing.SolidBrush(System.Drawing.Color.Red))
					graph.DrawString(c.X.ToString() + " / " + c.Y.ToString(), font, textBrush, 1f, 1f);
				// The file name is b padded to four digits, so calls with distinct b write
				// separate files.
				bitmap.Save(string.Format(@"c:\temp\2\{0:D4}p.bmp", b));
			}
		}
	}
}
