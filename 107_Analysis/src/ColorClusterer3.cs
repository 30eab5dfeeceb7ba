/*
 * Splits the pixels of one object region into colour clusters, then tidies them. SplitClusters
 * peels off hue bands of chromatic pixels from a circular hue histogram, then brightness bands of
 * gray pixels, then a remainder cluster. It marks claimed pixels in a private copy of the
 * confidence map, so each pixel joins at most one cluster. UniteClusters then cuts every cluster
 * into 4-connected pieces via BuildCluster. ExtractColorClusters also merges clusters with similar
 * mean colours, cuts the result into connected pieces again and computes per-cluster statistics;
 * DetectColorClusters stops after the first cut.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using Gardalor.Analysis;
using System.Windows;

public class ColorClusterer3
{
    /// <summary>
    /// Both values must reach 0.1. If either is below 0.2 the other must exceed 0.5; otherwise
    /// their sum must exceed 0.5. Example: 0.3 and 0.25 pass through the sum 0.55, while 0.15 and
    /// 0.4 fail.
    /// </summary>
    public static bool IsVividPair(double a, double b)
    {
        if (b < 0.1 || a < 0.1) return false;

        if (b < 0.2) return a > 0.5;
        if (a < 0.2) return b > 0.5;

        return a + b > 0.5;
    }

    public static bool IsChromaticColor(double h, double s, double v)
    {
        try
        {
            // Scales to whole hue degrees and saturation and value percentages for
            // ColorUtils.IsGray, pulling 360 and 100 down to 359 and 99.
            int hi = (int)h;
            if (hi == 360) hi--;
            int si = (int)(s * 100);
            if (si == 100) si--;
            int vi = (int)(v * 100);
            if (vi == 100) vi--;
            return !ColorUtils.IsGray(hi, si, vi);
        }
        catch (Exception) { }

        // Reached only when IsGray throws: then both saturation and value must exceed 0.05, so s
        // 0.3 with v 0.02 counts as non-chromatic.
        if (s > 0.05)
            return v > 0.05;
        return false;
    }

    /// <summary>
    /// Splits every cluster into its 4-connected pieces. A pixel listed in two clusters keeps the
    /// later cluster's label. Output order follows the first pixel met scanning x outer, y inner,
    /// so it can differ from the input order.
    /// </summary>
    private static List<ColorCluster> UniteClusters(int rx, int ry, List<ColorCluster> rg, int objix, byte[] _byrgb, int iStride)
    {
        // Label i+1 marks membership of cluster i; 0 means no cluster.
        int[,] arl = new int[rx, ry];
        for (int i = 0; i < rg.Count; i++)
            for (int j = 0; j < rg[i].clpix.Count; j++)
                arl[rg[i].clpix[j].x, rg[i].clpix[j].y] = i + 1;

        List<ColorCluster> ret = new List<ColorCluster>();
        List<int> _clr_nums = new List<int>();
        bool[,] b_visited = new bool[rx, ry];
        for (int i = 0; i < rx; i++)
            for (int j = 0; j < ry; j++)
                if (arl[i, j] > 0 && !b_visited[i, j])
                {
                    // BuildCluster marks each pixel it takes as visited, so each connected piece
                    // is emitted once.
                    ret.Add(BuildCluster(i, j, arl, b_visited, objix, _byrgb, rx, ry, iStride));
                    _clr_nums.Add(arl[i, j] - 1);
                }

        return ret;
    }
    private static List<ColorCluster> SplitClusters(byte[] rgb, byte[,] conf, int iStride, int iWidth, int iHeight, int iID, Rect rt)
    {
        // The rectangle is truncated to ints and used half-open: columns left..right-1, rows
        // top..bottom-1.
        int left = (int)rt.Left, right = (int)rt.Right, top = (int)rt.Top, bottom = (int)rt.Bottom;

        // Working map copied from conf: 1 is an unclaimed candidate and 2 is claimed. Any other
        // value keeps the pixel out of every cluster.
        byte[,] aclmap = new byte[iWidth, iHeight];
        List<ColorCluster> aclust = new List<ColorCluster>();

        int[] ah = new int[360];

        for (int i = 0; i < iWidth; i++)
            for (int j = 0; j < iHeight; j++)
                aclmap[i, j] = conf[i, j];

        for (int i = left; i < right; i++)
        {
            for (int j = top; j < bottom; j++)
            {
                if (conf[i, j] != 1) continue;

                // Pixels are three bytes in blue, green, red order, with rows iStride bytes apart.
                int ind = j * iStride + i * 3;

                byte bb = rgb[ind + 0];
                byte bg = rgb[ind + 1];
                byte br = rgb[ind + 2];
                double h, s, v;
                ColorConverter.RgbToHsv(br, bg, bb, out h, out s, out v);
                if (!IsChromaticColor(h, s, v))
                    continue;

                ah[(int)h]++;
            }
        }

        int bins = 20;

        List<int> anl = new List<int>();
        List<int> anr = new List<int>();

        // Each pass extracts one hue band and zeroes it. The loop stops when the band it finds
        // holds no pixels.
        while (true)
        {


            int sm = 0;

            for (int i = 0; i < bins; i++)
                sm += ah[i];

            // Circular sliding sum: after step i it covers bins i..i+19 mod 360, so argmax is the
            // start of the densest 20-degree window.
            int mx = sm;
            int argmax = 0;
            for (int i = 1; i < 360; i++)
            {
                sm += ah[(i + bins - 1) % 360] - ah[i - 1]; 
                if (sm > mx)
                {
                    mx = sm;
                    argmax = i;
                }
            }

            int mincnt = 10;
            // Average count per bin in the peak window. Edges grow while a 10-bin window averages
            // more than half of it. Example: a 400-pixel peak window gives 20 per bin, so growth
            // continues while 10 bins hold over 100 pixels.
            double midhtmax = (double)mx / bins;

            int midsm = 0;

            for (int i = (argmax + 360 - 1) % 360; i != (argmax + mincnt - 1) % 360; i = (i + 1) % 360)
            {
                midsm += ah[i];
            }

            int argl = (argmax + 360 - 1) % 360;

            // Slides a 10-bin window leftward one bin at a time. The guard keeps it from wrapping
            // round to the far end of the peak window. The increment after the loop leaves the
            // edge one bin right of the window that failed.
            while ((double)midsm / mincnt > midhtmax / 2 && argl != (argmax + bins) % 360)
            {
                midsm += ah[(argl - 1 + 360) % 360] - ah[(argl - 1 + mincnt) % 360];
                argl = (argl + 360 - 1) % 360;
            }
            argl = (argl + 1) % 360;


            midsm = 0;
            for (int i = (argmax + bins - mincnt + 1)%360; i != (argmax + bins)%360; i = (i + 1) % 360)
            {
                midsm += ah[i];
            }

            int argr = (argmax + bins - mincnt + 1) % 360;

            // Slides rightward likewise, stopping before the window reaches the left edge. Adding
            // 8 sets the right edge; with no slide, argr becomes argmax+19 mod 360, the last bin
            // of the peak window.
            while ((double)midsm / mincnt > midhtmax / 2 && (argr + mincnt) % 360 != argl)
            {
                midsm += ah[(argr + mincnt) % 360] - ah[argr];
                argr = (argr + 1) % 360;
            }
            argr = (argr + mincnt - 2) % 360;


            mx = 0;
            for (int i = argl; i != (argr + 1) % 360; i = (i + 1) % 360) mx += ah[i];

            if (mx <= 0) break;




            anl.Add(argl);
            anr.Add(argr);

            ColorCluster ccl = new ColorCluster();
            ccl.active = true;
            ccl.objix = iID;

            for (int i = left; i < right; i++)
            {
                for (int j = top; j < bottom; j++)
                {
                    if (aclmap[i, j] != 1) continue;

                    int ind = j * iStride + i * 3;

                    byte bb = rgb[ind + 0];
                    byte bg = rgb[ind + 1];
                    byte br = rgb[ind + 2];
                    double h, s, v;
                    ColorConverter.RgbToHsv(br, bg, bb, out h, out s, out v);

                    // InRange handles bands that cross 0 degrees. Claimed pixels were skipped
                    // above, so a pixel lands in at most one hue cluster.
                    if (!InRange((int)h, argl, argr, 360))
                        continue;

                    if (IsChromaticColor(h, s, v))
                    {
                        ColorClusterAnalyzer2.AddPixelToCluster(ccl, i, j, rgb, iStride);
                        aclmap[i, j] = 2;
                    }

                }
            }

            aclust.Add(ccl);

            // Zeroing the band keeps later passes from finding the same peak.
            for (int i = argl; i != (argr + 1) % 360; i = (i + 1) % 360)
                ah[i] = 0;

        }






        int total = 0;
        int binsz = 20;

        // Brightness histogram, indexed by value percent 0..100, of gray candidates the hue bands
        // left unclaimed.
        int[] gh = new int[101];
        for (int i = left; i < right; i++)
        {
            for (int j = top; j < bottom; j++)
            {
                if (aclmap[i, j] != 1) continue;

                int tind = j * iStride + i * 3;
                byte bb = rgb[tind + 0];
                byte bg = rgb[tind + 1];
                byte br = rgb[tind + 2];

                double h, s, v;
                ColorConverter.RgbToHsv(br, bg, bb, out h, out s, out v);

                if (ColorUtils.IsGray(h, s, v))
                {
                    gh[(int)(v * 100)]++;
                    total++;
                }
            }
        }


        int wholegh = 0;
        for (int i = 0; i <= 100; i++) wholegh += gh[i];

        if (total > 0)
        {

            while (true)
            {
                int sm = 0;

                for (int i = 0; i < binsz; i++)
                    sm += gh[i];

                int mx = sm;
                int argmax = 0;
                // The last start is 81, so the 20-bin window ends at bin 100.
                for (int i = 1; i <= 100 - binsz + 1; i++)
                {
                    sm += gh[i + binsz - 1] - gh[i - 1];
                    if (sm > mx)
                    {
                        mx = sm;
                        argmax = i;
                    }
                }

                // Widens the densest window by up to 10 bins per side, clipped to 0 and 100,
                // adding those counts to mx. Example: argmax 40 gives band 30..69; argmax 0 gives
                // 0..29.
                int l = argmax - 1;

                for (; l >= 0 && l >= argmax - 10; l--) mx += gh[l];
                l++;

                int r = argmax + binsz;
                for (; r <= 100 && r < argmax + binsz + 10; r++)  mx += gh[r];
                r--;


                // Stops once a band holds under a tenth of all gray pixels counted: with 1000 gray
                // pixels, a band of 99 ends it. Used bands are zeroed, so an emptied histogram
                // also ends it.
                if (mx * 10 < total) break;

                ColorCluster ret = new ColorCluster();
                ret.active = true;
                ret.objix = iID;


                int sub = 0;
                for (int i = left; i < right; i++)
                {
                    for (int j = top; j < bottom; j++)
                    {
                        if (aclmap[i, j] != 1) continue;

                        int tind = j * iStride + i * 3;
                        byte bb = rgb[tind + 0];
                        byte bg = rgb[tind + 1];
                        byte br = rgb[tind + 2];

                        double h, s, v;
                        ColorConverter.RgbToHsv(br, bg, bb, out h, out s, out v);

                        int intv = (int)(v * 100);
                        if (intv < l || intv > r) continue;

                        if (ColorUtils.IsGray(h, s, v))
                        {
                            ColorClusterAnalyzer2.AddPixelToCluster(ret, i, j, rgb, iStride);
                            aclmap[i, j] = 2;
                        }
                    }
                }

                sub = 0;
                for (int i = l; i <= r; i++)
                {
                    sub += gh[i];
                    gh[i] = 0;
                }

                aclust.Add(ret);

            }



            // Unclaimed candidates form one catch-all cluster, kept only if non-empty. It is only
            // built when some gray pixel was counted; otherwise leftover candidates join no
            // cluster.
            ColorCluster after = new ColorCluster();
            after.active = true;
            after.objix = iID;
            for (int i = left; i < right; i++)
            {
                for (int j = top; j < bottom; j++)
                {
                    if (aclmap[i, j] == 1) ColorClusterAnalyzer2.AddPixelToCluster(after, i, j, rgb, iStride);
                }
            }
            if (after.clpix.Count > 0)
                aclust.Add(after);
        }

        return aclust;
    }

    /// <summary>
    /// Runs the hue, gray and remainder split and then the connectivity cut, without the colour
    /// merge.
    /// </summary>
    public static List<ColorCluster> DetectColorClusters(byte[] rgb, byte[,] conf, int iStride, int iWidth, int iHeight, int iID, Rect rt)
    {
        List<ColorCluster> acl = SplitClusters(rgb, conf, iStride, iWidth, iHeight, iID, rt);
        acl = UniteClusters(iWidth, iHeight, acl, iID, rgb, iStride);

        return acl;
    }

    /// <summary>
    /// Two chromatic clusters merge when ColorUtils.IsInAngle accepts them. Two achromatic ones
    /// merge when their values differ by under 0.2, as 0.45 and 0.6 do. A mixed pair never merges.
    /// The caller passes saturation in hone/htwo and hue in w1/w2.
    /// </summary>
    private static bool CheckMerge(bool bone, double hone, double vone, double w1, bool btwo, double htwo, double vtwo, double w2)
    {
        if (!bone && !btwo)
        {
            return ColorUtils.IsInAngle(w1, hone, vone, w2, htwo, vtwo);
        }
        if (bone && btwo)
        {
            return (Math.Abs(vone - vtwo) < 0.2);
        }


        return false;
    }

    private static List<ColorCluster> UniteClustersBetter(List<ColorCluster> Clusters, int iWidth, int iHeight, int iID)
    {
        // Largest first, so each cluster can attach only to an earlier cluster of at least its
        // size.
        Clusters = Clusters.OrderByDescending(cl => cl.clpix.Count).ToList();
        int N = Clusters.Count;

        bool[,] b_inCluster = new bool[N, N];

        double[] hue = new double[N];
        double[] si = new double[N];
        double[] v = new double[N];

        byte[] r = new byte[N];
        byte[] g = new byte[N];
        byte[] b = new byte[N];

        for (int i = 0; i < N; i++)
        {
            // Mean colour from the summed channels divided by pixel count, rounded to bytes.
            r[i] = (byte)Math.Round((double)Clusters[i].r1 / Clusters[i].clpix.Count);
            g[i] = (byte)Math.Round((double)Clusters[i].g1 / Clusters[i].clpix.Count);
            b[i] = (byte)Math.Round((double)Clusters[i].b1 / Clusters[i].clpix.Count);

            ColorConverter.RgbToHsv(r[i], g[i], b[i], out hue[i], out si[i], out v[i]);
        }

        bool[] badAngle = new bool[N];
        for (int i = 0; i < N; i++)
        {
            ColorFlags par = ColorFlagsProvider.GetFlags(r[i], g[i], b[i]);
            // Black, white, gray or neutral mean colours take the achromatic branch of CheckMerge.
            badAngle[i] = par.IsBlack || par.IsWhite || par.IsGray || par.IsNeutral;
        }

        int[] father = new int[Clusters.Count];
        for (int i = 0; i < Clusters.Count; i++) father[i] = i;

        // Each cluster looks only at earlier clusters that are still roots. So every non-root
        // points straight at a root that comes before it, and clrs[father[i]] exists when it is
        // used below.
        for (int i = 0; i < Clusters.Count; i++)
        {
            double dist = double.MaxValue;
            int args = -1;

            for (int j = 0; j < i; j++)
            {
                if (father[j] != j) continue;

                if (CheckMerge(badAngle[i], si[i], v[i], hue[i], badAngle[j], si[j], v[j], hue[j]))
                {
                    // Squared distance between points made of value plus a chroma vector of length
                    // v·s at the hue angle. Example: v 1, s 1 at hues 0 and 90 give (1,0,1) and
                    // (1,1,0), distance 2.
                    double cdist = Math.Pow(v[i] - v[j], 2) + Math.Pow(v[i] * si[i] * Math.Sin(hue[i] * Math.PI / 180) - v[j] * si[j] * Math.Sin(hue[j] * Math.PI / 180), 2)
                        + Math.Pow(v[i] * si[i] * Math.Cos(hue[i] * Math.PI / 180) - v[j] * si[j] * Math.Cos(hue[j] * Math.PI / 180), 2);

                    if (cdist < dist)
                    {
                        dist = cdist;
                        args = j;
                    }

                }
            }
            if (args != -1)
                father[i] = args;
        }


        ColorCluster[] clrs = new ColorCluster[Clusters.Count];

        for (int i = 0; i < Clusters.Count; i++)
        {
            if (father[i] == i)
            {
                clrs[i] = new ColorCluster();
                clrs[i].active = true;
                clrs[i].objix = iID;
            }

            // A root creates its output cluster first; every cluster is then absorbed into its
            // root's cluster.
            ColorClusterAnalyzer.AbsorbCluster(clrs[father[i]], Clusters[i]);

        }


        List<ColorCluster> u = new List<ColorCluster>();
        for (int i = 0; i < Clusters.Count; i++)
        {
            if (father[i] == i) u.Add(clrs[i]);
        }

        return u;

    }

    /// <summary>
    /// Links pairs that share a numClr value and whose mean positions lie within 30% of the width
    /// and 20% of the height. It then merges each linked group through dfs into one new cluster.
    /// </summary>
    private static List<ColorCluster> UniteColorClusters(List<ColorCluster> Clusters, List<int> numClr, int iWidth, int iHeight, int iID)
    {
        int N = Clusters.Count;

        bool[,] b_inCluster = new bool[N, N];

        for (int i = 0; i < N; i++)
        {
            for (int j = i + 1; j < N; j++)
            {
                if (numClr[i] != numClr[j]) continue;

                if (Math.Abs(Clusters[i].x1 / Clusters[i].clpix.Count - Clusters[j].x1 / Clusters[j].clpix.Count) < iWidth * 0.3
                                && Math.Abs(Clusters[i].y1 / Clusters[i].clpix.Count - Clusters[j].y1 / Clusters[j].clpix.Count) < iHeight * 0.2)
                    b_inCluster[j, i] = b_inCluster[i, j] = true;

            }

        }

        List<ColorCluster> u = new List<ColorCluster>();
        bool[] visited = new bool[N];


        for (int i = 0; i < N; i++)
        {
            if (!visited[i])
            {
                ColorCluster newCluster = new ColorCluster();
                newCluster.active = true;
                newCluster.objix = iID;

                dfs(i, visited, b_inCluster, newCluster, Clusters);
                u.Add(newCluster);
            }
        }

        return u;
    }

    public static List<ColorCluster> ExtractColorClusters(byte[] rgb, byte[,] conf, int iStride, int iWidth, int iHeight, int iID, Rect rt)
    {
        List<ColorCluster> acl = SplitClusters(rgb, conf, iStride, iWidth, iHeight, iID, rt);
        acl = UniteClusters(iWidth, iHeight, acl, iID, rgb, iStride);
        acl = UniteClustersBetter(acl, iWidth, iHeight, iID);
        // Merged clusters may cover separate areas, so they are cut into connected pieces again
        // before statistics are computed.
        acl = UniteClusters(iWidth, iHeight, acl, iID, rgb, iStride);


		foreach (var xx in acl)
			ColorClusterAnalyzer2.ComputeClusterStats(xx);

		return acl;
    }

    /// <summary>
    /// Inclusive circular range; when from exceeds to it wraps, so 350..9 accepts 355 and 5 but not
    /// 180.
    /// </summary>
    private static bool InRange(int value, int from, int to, int size)
    {
        if (from <= to)
            return value >= from && value <= to;
        return value >= from || value <= to;
    }

    /// <summary>
    /// Breadth-first flood fill from the seed over 4-neighbours that carry the seed's label. Pixels
    /// are marked visited when queued, so none is added twice.
    /// </summary>
    private static ColorCluster BuildCluster(int sx, int sy, int[,] labels, bool[,] visited, int objix, byte[] rgb, int width, int height, int iStride)
    {
        ColorCluster cluster = new ColorCluster();
        cluster.active = true;
        cluster.objix = objix;

        int[] dx = new int[] { 0, 1, 0, -1 };
        int[] dy = new int[] { 1, 0, -1, 0 };

        Queue<System.Drawing.Point> queue = new Queue<System.Drawing.Point>();
        queue.Enqueue(new System.Drawing.Point(sx, sy));
        visited[sx, sy] = true;
        int label = labels[sx, sy];

        while (queue.Count > 0)
        {
            System.Drawing.Point pt = queue.Dequeue();
            ColorClusterAnalyzer2.AddPixelToCluster(cluster, pt.X, pt.Y, rgb, iStride);

            for (int k = 0; k < 4; k++)
            {
                int nx = pt.X + dx[k];
                int ny = pt.Y + dy[k];
                if (nx >= 0 && nx < width && ny >= 0 && ny < height && !visited[nx, ny] && labels[nx, ny] == label)
                {
                    visited[nx, ny] = true;
                    queue.Enqueue(new System.Drawing.Point(nx, ny));
                }
            }
        }

        return cluster;
    }

    /// <summary>
    /// Recursive depth-first walk over the link matrix, absorbing every reachable cluster into
    /// target; recursion depth can reach the cluster count.
    /// </summary>
    private static void dfs(int ix, bool[] visited, bool[,] links, ColorCluster target, List<ColorCluster> Clusters)
    {
        visited[ix] = true;
        ColorClusterAnalyzer.AbsorbCluster(target, Clusters[ix]);
        for (int i = 0; i < visited.Length; i++)
        {
            if (!visited[i] && links[ix, i])
                dfs(i, visited, links, target, Clusters);
        }
    }
}
