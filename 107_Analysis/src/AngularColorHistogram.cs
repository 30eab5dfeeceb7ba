/*
 * Builds a hue histogram over the cells a ClusterSummary lists, then peels clusters off it: each
 * GetRank call gives the tallest still unlabelled bin and a run of similar neighbours a new label
 * in visited. Bins and visited are shared state, so a constructor must run first, and bins
 * labelled by earlier calls are skipped as peaks later.
 */
using System;

// Кластеризация для квадратной сетки, клеткам которой необходим только один параметр (цвет).
public class AngularColorHistogram : RankedItem {
	public double AngleStep;
	public int BinCount;
	public double[] Bins;
	public byte[] visited;
	public byte CurrentLabel;

	#region конструкторы

	public unsafe AngularColorHistogram(int a, int b, byte* c, ClusterSummary g, double h) {
		AngleStep = h;
		// With h = 10 this gives 37 bins, so hue 359 lands in bin 35 and exactly 360 lands in the
		// spare last bin.
		BinCount = (int)Math.Floor(360d / h) + 1;
		Bins = new double[BinCount];
		visited = new byte[BinCount];
		fixed (double* t = Bins) {
			for (int x = 0; x < g.CellCount; x++) {
				int y = (g.PCellX[x] * a + g.PCellY[x]) * 3;
				byte z = c[y];
				byte w = *(c + y + 1);
				byte q = *(c + y + 2);
				// Cells whose three bytes are all 0xff are left out, and the byte at offset 2 is
				// passed to RgbToHsv first.
				if ((q != 0xff) || (w != 0xff) || (z != 0xff)) {
					ColorConverter.RgbToHsv(
						q, w, z, out double qq, out double aa, out double me);
					int jk = (int)Math.Floor(qq / h);
					*(t + jk) = *(t + jk) + 1;
				}
			}
		}
	}

	public unsafe AngularColorHistogram(int a, int b, float* c, ClusterSummary g, double h) {
		AngleStep = h;
		BinCount = (int)Math.Floor(360d / h) + 1;
		Bins = new double[BinCount];
		visited = new byte[BinCount];
		fixed (double* t = Bins) {
			for (int x = 0; x < g.CellCount; x++) {
				int y = (g.PCellX[x] * a + g.PCellY[x]) * 3;
				float z = c[y];
				float w = *(c + y + 1);
				float q = *(c + y + 2);
				if (((q < 254.5) || (w < 254.5) || (z < 254.5))) {
					ColorConverter.RgbToHsv(q, w, z, out var qq, out var aa, out var me);
					int jk = (int)Math.Floor(qq / h);
					*(t + jk) = *(t + jk) + 1;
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
		// 2) Поиск пиков вправо
		bool f = true;
		const int rq = 5;
		const double ew = 0.3;
		const double ff = 1.1;
		// Walks right while each bin is over 0.3 and under 1.1 times its left neighbour and is
		// still unlabelled. The first failure clears f and ends the run: with a peak of 100, a 50
		// is taken, then a 60 exceeds 55 and stops it.
		for (int i = 1; i <= rq; i++) {
			int pos = max + i;
			if (pos >= 0 && (pos < BinCount) &&
			    Bins[pos] > Bins[pos - 1] * ew &&
			    Bins[pos] < Bins[pos - 1] * ff && f &&
			    visited[pos] == 0)
				visited[pos] = KV;
			else
				f = false;
		}

		// и влево
		f = true;
		for (int i = 1; i <= rq; i++) {
			int pos = max - i;
			if (pos >= 0 && (pos < BinCount) &&
			    Bins[pos] > Bins[pos + 1] * ew &&
			    Bins[pos] < Bins[pos + 1] * ff && f &&
			    visited[pos] == 0)
				visited[pos] = KV;
			else
				f = false;
		}

		return KV;
	}
}
