/*
 * Builds a two-dimensional histogram whose rows come from mapping each cell's colour index through
 * s and whose columns are hue bins. GetRank then labels clusters one per call, growing each one
 * over square rings around its peak, while Bins and visited carry state from the constructor to
 * every later call.
 */
using System;

// Кластеризация для квадратной сетки, клеткам которой необходим 2 параметра (расстояние, цвет).
public class PolarColorHistogram : RankedItem {
	public double RadialScale;
	public double AngleStep;
	public int RadialBinCount;
	public int AngleBinCount;
	public int BinCount;
	public double[] Bins;
	public byte[] visited;
	public byte CurrentLabel;

	#region конструкторы

	public unsafe PolarColorHistogram(int a, int b, byte* c, ClusterSummary g, double h, int i,
		byte[] s) {
		RadialScale = 1;
		AngleStep = h;
		RadialBinCount = i;
		AngleBinCount = (int)Math.Floor(360d / h) + 1;
		BinCount = RadialBinCount * AngleBinCount;
		Bins = new double[BinCount];
		visited = new byte[BinCount];
		fixed (double* arr = Bins) {
			for (int x = 0; x < g.CellCount; x++)
				if ((g.PCellX[x] < b) && (g.PCellY[x] < a)) {
					int y = (g.PCellX[x] * a + g.PCellY[x]) * 3;
					byte z = c[y];
					byte w = *(c + y + 1);
					byte q = *(c + y + 2);
					if ((q != 0xff) || (w != 0xff) || (z != 0xff)) {
						ColorConverter.RgbToHsv(q, w, z, out double qq, out double aa,
							out double me);
						byte KL = (byte)ColorConverter.GetColorIndex(q, w, z, 2);
						byte rz = s[KL];
						int hs = (int)Math.Floor(qq / h);
						// The bin index is row-major: with AngleBinCount 37, row 2 and hue bin 6
						// give bin 80.
						int jk = rz * AngleBinCount + hs;
						*(arr + jk) = *(arr + jk) + 1;
					}
				}
		}
	}

	public unsafe PolarColorHistogram(int a, int b, float* c, ClusterSummary g, double h, int i,
		byte[] s) {
		RadialScale = 1;
		AngleStep = h;
		RadialBinCount = i;
		AngleBinCount = (int)Math.Floor(360d / h) + 1;
		BinCount = RadialBinCount * AngleBinCount;
		Bins = new double[BinCount];
		visited = new byte[BinCount];
		fixed (double* arr = Bins) {
			for (int x = 0; x < g.CellCount; x++)
				if ((g.PCellX[x] < b) && (g.PCellY[x] < a)) {
					int y = (g.PCellX[x] * a + g.PCellY[x]) * 3;
					float z = c[y];
					float w = *(c + y + 1);
					float q = *(c + y + 2);
					if (((q < 254.5) || (w < 254.5) || (z < 254.5))) {
						ColorConverter.RgbToHsv(q, w, z, out double qq, out double aa,
							out double me);
						byte KL = (byte)ColorConverter.GetColorIndex(q, w, z, 2);
						byte rz = s[KL];
						int hs = (int)Math.Floor(qq / h);
						int jk = rz * AngleBinCount + hs;
						*(arr + jk) = *(arr + jk) + 1;
					}
				}
		}
	}

	#endregion

	public override int GetRank() {
		CurrentLabel += 1;
		byte KV = CurrentLabel;
		// 1) Поиск максимального пика
		double lg = 0;
		int max = -1;
		for (int i = 0; i < BinCount; i++)
			if (Bins[i] > lg && visited[i] == 0) {
				lg = Bins[i];
				max = i;
			}

		// Если все пики нулевые, то данные кончились.
		if (max < 0) return -1;

		visited[max] = KV;
		// Splits the peak bin back into its row and hue column; for example, bin 80 gives row 2,
		// column 6 when AngleBinCount is 37.
		int index_i = max / AngleBinCount;
		int index_j = max % AngleBinCount;
		double t = Bins[max];
		double dw = 0.3;
		double dz = 1.1;
		bool f = true;
		// Grows the cluster over rings at Chebyshev distance 1 to 4 around the peak. Bins between
		// 0.3 and 1.1 times t are labelled and their mean becomes the next t: a peak of 100 with
		// ring values 40 and 60 gives t = 50, so the next ring accepts 15 to 55. A ring with no
		// match clears f and stops the growth.
		for (int i1 = 1; i1 < 5; i1++) {
			double sum = 0;
			int count = 0;
			for (int di = -i1; di <= i1; di++)
			for (int dj = -i1; dj <= i1; dj++) {
				int i = index_i + di;
				int j = index_j + dj;
				if (i >= 0 && i < RadialBinCount && j >= 0 && j < AngleBinCount && f &&
				    (Math.Abs(dj) == i1 || Math.Abs(di) == i1)) {
					int r = i * AngleBinCount + j;
					double v = Bins[r];
					if (v > t * dw && v < t * dz) {
						sum += v;
						count++;
						visited[r] = KV;
					}
				}
			}

			if (count > 0)
				t = sum / count;
			else
				f = false;
		}

		return KV;
	}
}
