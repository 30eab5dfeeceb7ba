/*
 * Splits the pixels of a binary mask, where a value of 1 marks a pixel to group, into colour
 * clusters, merges touching clusters, and cuts a region in two at a chosen row. In the Find
 * methods, clusters grow by breadth-first flood fill over 8-connected neighbours and share one
 * used array, so each mask pixel joins exactly one cluster. AddPixelToCluster keeps running
 * coordinate and channel sums, which ComputeClusterStats later turns into means and a bounding
 * box. The merge routines label a map with cluster index plus one, count 4-connected contacts
 * between clusters, and repeatedly union groups through a representative array until a threshold
 * stops them. Colour buffers hold three bytes per pixel in row-major order, and a cluster's sums
 * must be filled before ComputeClusterStats divides them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Drawing;
using Gardalor.Analysis;


/// <summary>
/// Holds only static methods and no fields, so calls share no state except the lists, arrays and
/// clusters passed in.
/// </summary>
public class ColorClusterAnalyzer2
{
    /// <summary>
    /// H comes from Color.GetHue in degrees, S is 1 − min/max, and V is max/255, so S and V lie in
    /// [0,1]. A black pixel has max 0, so S is set to 0 to avoid dividing by zero. Example:
    /// (200,100,50) gives S = 1 − 50/200 = 0.75 and V = 200/255 ≈ 0.784.
    /// </summary>
    public static void ToHsv(Color clr, out double H, out double S, out double V)
    {
        int max = Math.Max(clr.R, Math.Max(clr.G, clr.B));
        int min = Math.Min(clr.R, Math.Min(clr.G, clr.B));
        H = clr.GetHue();
        S = (max == 0) ? 0 : (1d - (1d * min / max));
        V = max / 255d;
    }

    /// <summary>
    /// The result equals the IsSkin flag that ColorFlagsProvider.GetFlags reports for the given
    /// bytes.
    /// </summary>
    public static bool IsTargetColor(byte r, byte g, byte b)
    {
        bool skintint = false;
        ColorFlags skinhsv = ColorFlagsProvider.GetFlags(r, g, b);
        if ((skinhsv.IsSkin == true))
        {
            skintint = true;
        }
        return (skintint);
    }

    /// <summary>
    /// Tallies each cluster pixel that carries exactly one of six colour flags and sums its
    /// coordinates into a per-colour slot. A colour bit is ORed into cl.Color when that colour's
    /// share of all cluster pixels passes its threshold, and that slot's sums are then divided into
    /// a mean position. The bits are only ORed, so the caller must clear Color first;
    /// ComputeClusterStats does this.
    /// </summary>
    static void DetectClusterColors(ColorCluster cl, int w3, byte[] r)
    {
        // clrCnt counts gray pixels, and the other counters are named by their colour.
        int clrCnt = 0, whiteClrCnt = 0, blackClrCnt = 0, blueClrCnt = 0, orangeClrCnt = 0, yellowClrCnt = 0;
        // Slot layout: 0 white, 1 gray, 2 orange, 3 blue, 4 yellow, 5 black.
        cSpotClr[] clrSpotCenters = new cSpotClr[6];
        for (int p = 0; p < cl.clpix.Count; p++)
        {
            int xx = cl.clpix[p].X;
            int yy = cl.clpix[p].Y;
            // The stride here is w3 * 3, so w3 is the image width in pixels (callers pass jpgW).
            // In AddPixelToCluster, w3 is already the byte stride.
            byte cb = r[yy * w3 * 3 + xx * 3];
            byte cg = r[yy * w3 * 3 + xx * 3 + 1];
            ColorFlags flags = ColorConverter.GetColorFlags(r[yy * w3 * 3 + xx * 3 + 2], cg, cb);

            bool isWhite = flags.IsWhite;
            bool isBlack = flags.IsBlack;
            bool isBlue = flags.IsBlue;
            bool isOrange = flags.IsOrange;
            bool isYellow = flags.IsYellow;
            bool isGray = flags.IsGray;

            // A pixel with zero flags or with two or more flags adds to no counter, but it still
            // counts in the cl.clpix.Count denominator used below.
            if ((isWhite ? 1 : 0) + (isBlack ? 1 : 0) + (isBlue ? 1 : 0) + (isOrange ? 1 : 0) + (isYellow ? 1 : 0) + (isGray ? 1 : 0) == 1)
            {
                if (isGray == true)
                {
                    clrCnt++;
                    clrSpotCenters[1].X += xx;
                    clrSpotCenters[1].Y += yy;
                }
                if (isOrange == true)
                {
                    orangeClrCnt++;
                    clrSpotCenters[2].X += xx;
                    clrSpotCenters[2].Y += yy;
                }
                if (isBlue == true)
                {
                    blueClrCnt++;
                    clrSpotCenters[3].X += xx;
                    clrSpotCenters[3].Y += yy;
                }
                if (isYellow == true)
                {
                    yellowClrCnt++;
                    clrSpotCenters[4].X += xx;
                    clrSpotCenters[4].Y += yy;
                }
                if (isBlack == true)
                {
                    blackClrCnt++;
                    clrSpotCenters[5].X += xx;
                    clrSpotCenters[5].Y += yy;
                }
                if (isWhite == true)
                {
                    whiteClrCnt++;
                    clrSpotCenters[0].X += xx;
                    clrSpotCenters[0].Y += yy;
                }
            }
        }

        // Example: 100 pixels with 11 white gives 0.11 > 0.10, so the White bit is set and slot 0
        // becomes the mean position. With 10 white, the bit is not set and slot 0 keeps its raw
        // sums. A count of zero can never pass the ratio, so these divisions never divide by zero.
        if ((double)whiteClrCnt / cl.clpix.Count > 0.10)
        {
            cl.Color |= ClusterColor.White;
            clrSpotCenters[0].X /= whiteClrCnt;
            clrSpotCenters[0].Y /= whiteClrCnt;
        }
        // Gray needs more than a quarter of the pixels, while every other colour needs more than a
        // tenth.
        if ((double)clrCnt / cl.clpix.Count > 0.25)
        {
            cl.Color |= ClusterColor.Gray;
            clrSpotCenters[1].X /= clrCnt;
            clrSpotCenters[1].Y /= clrCnt;
        }
        if ((double)orangeClrCnt / cl.clpix.Count > 0.10)
        {
            cl.Color |= ClusterColor.Orange;
            clrSpotCenters[2].X /= orangeClrCnt;
            clrSpotCenters[2].Y /= orangeClrCnt;
        }
        if ((double)blueClrCnt / cl.clpix.Count > 0.10)
        {
            cl.Color |= ClusterColor.Blue;
            clrSpotCenters[3].X /= blueClrCnt;
            clrSpotCenters[3].Y /= blueClrCnt;
        }
        if ((double)yellowClrCnt / cl.clpix.Count > 0.10)
        {
            cl.Color |= ClusterColor.Yellow;
            clrSpotCenters[4].X /= yellowClrCnt;
            clrSpotCenters[4].Y /= yellowClrCnt;
        }
        if ((double)blackClrCnt / cl.clpix.Count > 0.10)
        {
            cl.Color |= ClusterColor.Black;
            clrSpotCenters[5].X /= blackClrCnt;
            clrSpotCenters[5].Y /= blackClrCnt;
        }
        // Copies all six slots, both averaged and raw, so cl.ColorSpotCenters must have room for
        // at least six entries.
        Array.Copy(clrSpotCenters, cl.ColorSpotCenters, 6);
    }

    /// <summary>
    /// Divides the sums already stored in x1, y1, r1, g1 and b1 by the pixel count, so
    /// AddPixelToCluster or AccumulateClusterSums must have filled them first. It then takes the
    /// bounding box from the pixel list and clears Color so that a following DetectClusterColors
    /// starts from no bits.
    /// </summary>
    public static void ComputeClusterStats(ColorCluster cl)
    {
        cl.sx = cl.x1 / cl.clpix.Count;
        cl.sy = cl.y1 / cl.clpix.Count;
        cl.sr = cl.r1 / cl.clpix.Count;
        cl.sg = cl.g1 / cl.clpix.Count;
        cl.sb = cl.b1 / cl.clpix.Count;
        int cnt = cl.clpix.Count;
        // Starting the maxima at 0 works because pixel coordinates are non-negative array indices.
        double maxX = 0, maxY = 0, minX = Int32.MaxValue, minY = Int32.MaxValue;
        for (int p = 0; p < cnt; p++)
        {
            double x1 = cl.clpix[p].X;
            double y1 = cl.clpix[p].Y;
            if (x1 > maxX) maxX = x1;
            if (y1 > maxY) maxY = y1;
            if (x1 < minX) minX = x1;
            if (y1 < minY) minY = y1;
        }
        cl.clpixXMax = maxX;
        cl.clpixYMax = maxY;
        cl.clpixXMin = minX;
        cl.clpixYMin = minY;
        cl.Color = 0;
    }

    /// <summary>
    /// Adds to whatever sums the cluster already holds and never resets them, so calling it twice
    /// over the same pixels doubles them. Here w3 is the byte stride, width × 3, and channels are
    /// read as blue, green, red at offsets 0, 1 and 2. It sets means and the bounding box like
    /// ComputeClusterStats but leaves Color unchanged.
    /// </summary>
    public static void AccumulateClusterSums(ColorCluster cl, byte[] pix, int w3)
    {
        int maxX = Int32.MinValue, minX = Int32.MaxValue, maxY = Int32.MinValue, minY = Int32.MaxValue;
        for (int p = 0; p < cl.clpix.Count; p++)
        {
            int x = cl.clpix[p].X;
            int y = cl.clpix[p].Y;
            cl.x1 += x;
            cl.y1 += y;
            cl.b1 += pix[y * w3 + x * 3];
            cl.g1 += pix[y * w3 + x * 3 + 1];
            cl.r1 += pix[y * w3 + x * 3 + 2];
            if (x > maxX) maxX = x;
            if (y > maxY) maxY = y;
            if (x < minX) minX = x;
            if (y < minY) minY = y;
        }
        cl.sx = cl.x1 / cl.clpix.Count;
        cl.sy = cl.y1 / cl.clpix.Count;
        cl.sr = cl.r1 / cl.clpix.Count;
        cl.sg = cl.g1 / cl.clpix.Count;
        cl.sb = cl.b1 / cl.clpix.Count;
        cl.clpixXMax = maxX;
        cl.clpixXMin = minX;
        cl.clpixYMax = maxY;
        cl.clpixYMin = minY;
    }

    /// <summary>
    /// Drops inactive clusters, then greedily merges touching groups whose average colours are
    /// closest until the best distance reaches 0.9. It rebuilds one fresh cluster per group, with
    /// summed sums, copied pixels, stats and colour flags. It replaces clusterList's contents in
    /// place, and the out list gives, for each new cluster, the original clusters it was built
    /// from.
    /// </summary>
    public static void MergeClustersByColor(List<ColorCluster> clusterList, int jpgW, int jpgH, int MinClusterSize, byte[] r, out List<List<ColorCluster>> clusterPixInClustersLst)
    {
        while (true)
        {
            // Each pass removes the first inactive cluster, and the loop ends when none is left.
            ColorCluster cl = clusterList.FirstOrDefault(gg => !gg.active);
            if (cl == null) break;
            clusterList.Remove(cl);
        }
        // Labels are index + 1, so 0 means no cluster. A pixel listed by two clusters keeps the
        // later cluster's label.
        int[,] img = new int[jpgW, jpgH];
        for (int i = 0; i < clusterList.Count; i++)
        {
            for (int j = 0; j < clusterList[i].clpix.Count; j++)
            {
                img[clusterList[i].clpix[j].X, clusterList[i].clpix[j].Y] = i + 1;
            }
        }
        // joined[a,b] counts 4-connected pixel contacts between clusters a and b. Each touching
        // pixel pair is visited from both sides, and each visit increments both entries, so one
        // shared edge adds 2 to joined[a,b] and 2 to joined[b,a].
        int[,] joined = new int[clusterList.Count, clusterList.Count];
        for (int x = 0; x < jpgW; x++)
        {
            for (int y = 0; y < jpgH; y++)
            {
                if (img[x, y] > 0)
                {
                    for (int xx = -1; xx <= 1; xx++)
                    {
                        for (int yy = -1; yy <= 1; yy++)
                        {
                            if (Math.Abs(xx) + Math.Abs(yy) == 1)
                            {
                                int xxx = x + xx;
                                int yyy = y + yy;
                                if (xxx >= 0 && yyy >= 0 && xxx < jpgW && yyy < jpgH && img[xxx, yyy] > 0 &&
                                    img[x, y] != img[xxx, yyy])
                                {
                                    joined[img[x, y] - 1, img[xxx, yyy] - 1]++;
                                    joined[img[xxx, yyy] - 1, img[x, y] - 1]++;

                                }
                            }
                        }
                    }
                }
            }
        }

        // Union maps each cluster index to its group's representative. Every value v stored in it
        // satisfies Union[v] == v, because a merge relabels the whole cl_y group, cl_y included,
        // to cl_x, and cl_x itself is never changed.
        int[] Union = new int[clusterList.Count];
        double[] clcent_r = new double[clusterList.Count];
        double[] clcent_g = new double[clusterList.Count];
        double[] clcent_b = new double[clusterList.Count];
        double[] cnt = new double[clusterList.Count];
        for (int pp = 0; pp < Union.Length; pp++)
        {
            Union[pp] = pp;
            clcent_r[pp] = clusterList[pp].r1;
            clcent_g[pp] = clusterList[pp].g1;
            clcent_b[pp] = clusterList[pp].b1;
            cnt[pp] = clusterList[pp].clpix.Count;
        }
        Color[] avgClr = new Color[clusterList.Count];
        for (int i = 0; i < Union.Length; i++)
        {
            // avgClr is indexed by representative, and for a merged group it is only kept current
            // at the representative's slot.
            avgClr[i] = ColorClusterAnalyzer.ComputeClustersColor(new List<ColorCluster>() { clusterList[i] });
        }
        while (true)
        {
            // If no adjacent pair lies in different groups, bestSimilarity stays at MaxValue and
            // the 0.9 test exits before cl_x or cl_y (still −1) is used.
            double bestSimilarity = Double.MaxValue;
            int bestJoinCnt = int.MinValue;
            int cl_x = -1, cl_y = -1;
            for (int x = 0; x < clusterList.Count; x++)
            {
                for (int y = x + 1; y < clusterList.Count; y++)
                {
                    if (Union[y] != Union[x] && joined[x, y] > 0)
                    {
                        double similarity = ColorFlagsProvider.ColorDistance(avgClr[Union[x]].R, avgClr[Union[x]].G, avgClr[Union[x]].B,
                                                                         avgClr[Union[y]].R, avgClr[Union[y]].G, avgClr[Union[y]].B);
                        // && binds tighter than ||, so a pair wins if its distance is strictly
                        // smaller, or if it is within 0.1 of the best and its contact count is
                        // larger. Example: best 0.50 with 4 contacts, candidate 0.55 with 10
                        // contacts, so the candidate replaces it. The count compared is the
                        // contact count of the member pair x,y, not of the whole groups.
                        if (similarity < bestSimilarity || Math.Abs(similarity - bestSimilarity) < 0.1 && joined[x, y] > bestJoinCnt)
                        {
                            bestSimilarity = similarity;
                            bestJoinCnt = joined[x, y];
                            cl_x = Union[x];
                            cl_y = Union[y];
                        }
                    }
                }
            }
            // 0.9 is measured on the scale of ColorFlagsProvider.ColorDistance. A pair is merged
            // only while its distance stays below it.
            if (bestSimilarity >= 0.9)
                break;
            clcent_r[cl_x] += clcent_r[cl_y];
            clcent_g[cl_x] += clcent_g[cl_y];
            clcent_b[cl_x] += clcent_b[cl_y];
            cnt[cl_x] += cnt[cl_y];
            // Moves every member of group cl_y, including cl_y itself, into group cl_x.
            for (int i = 0; i < Union.Length; i++)
            {
                if (Union[i] == cl_y)
                    Union[i] = cl_x;
            }
            List<ColorCluster> colorSet = new List<ColorCluster>();
            for (int i = 0; i < Union.Length; i++)
            {
                if (Union[i] == cl_x)
                    colorSet.Add(clusterList[i]);
            }
            // The merged colour is recomputed from all member clusters, not blended from the two
            // previous averages.
            avgClr[cl_x] = ColorClusterAnalyzer.ComputeClustersColor(colorSet);
        }

        List<ColorCluster> ans = new List<ColorCluster>();
        clusterPixInClustersLst = new List<List<ColorCluster>>();

        // Only representatives satisfy Union[cl_x] == cl_x, so each surviving group yields exactly
        // one output cluster.
        for (int cl_x = 0; cl_x < Union.Length; cl_x++)
        {
            if (Union[cl_x] == cl_x)
            {
                ColorCluster capi = new ColorCluster();
                capi.active = true;
                // Every output cluster takes objix from the first input cluster. This line is
                // reached only when at least one cluster remains.
                capi.objix = clusterList[0].objix;
                List<ColorCluster> clPix = new List<ColorCluster>();
                for (int i = 0; i < Union.Length; i++)
                {
                    if (Union[i] == cl_x)
                    {
                        capi.x1 += clusterList[i].x1;
                        capi.y1 += clusterList[i].y1;
                        capi.r1 += clusterList[i].r1;
                        capi.g1 += clusterList[i].g1;
                        capi.b1 += clusterList[i].b1;
                        clPix.Add(clusterList[i]);
                    }
                }
                for (int i = 0; i < Union.Length; i++)
                {
                    if (Union[i] == cl_x)
                    {
                        // Pixels are copied as new PixelPoint values, so the output clusters do
                        // not share pixel lists with the inputs.
                        capi.clpix.AddRange(clusterList[i].clpix.Select(pix => new PixelPoint(pix.X, pix.Y)));
                    }
                }
                // Order matters: ComputeClusterStats clears Color before DetectClusterColors ORs
                // in the new bits. jpgW is passed as DetectClusterColors' pixel width.
                ComputeClusterStats(capi);
                DetectClusterColors(capi, jpgW, r);
                ans.Add(capi);
                clusterPixInClustersLst.Add(clPix);
            }
        }
        // Clearing and refilling the same list object lets the caller's reference see the merged
        // clusters.
        clusterList.Clear();
        clusterList.AddRange(ans);
    }

    /// <summary>
    /// Sets sr, sg and sb to the mean colour of the brightest quarter of the cluster's pixels, with
    /// at least one pixel used. Each entry carries R, G, B and its brightest channel, and entries
    /// are ordered by Value in descending order. Example: 10 pixels gives 10 / 4 = 2 entries
    /// averaged. An empty cluster takes zero entries, so all three become 0.
    /// </summary>
    public static void SetDominantColor(ColorCluster cl, byte[] pix, int w3)
    {
        // The list is built with one element and cleared at once, so it starts empty.
        List<ColorQuad<byte, byte, byte, byte>> sorted = new List<ColorQuad<byte, byte, byte, byte>>() { new ColorQuad<byte, byte, byte, byte>(0, 0, 0, 0) };
        sorted.Clear();
        for (int p = 0; p < cl.clpix.Count; p++)
        {
            int xx = cl.clpix[p].X;
            int yy = cl.clpix[p].Y;
            byte cb = pix[yy * w3 + xx * 3];
            byte cg = pix[yy * w3 + xx * 3 + 1];
            byte cr = pix[yy * w3 + xx * 3 + 2];
            sorted.Add(new ColorQuad<byte, byte, byte, byte>(cr, cg, cb, Math.Max(cb, Math.Max(cg, cr))));
        }
        // OrderBy is stable, so after Reverse, entries with equal Value appear in the opposite of
        // their pixel order.
        sorted = sorted.OrderBy(bc => bc.Value).Reverse().ToList();
        int maxClr = Math.Max(1, sorted.Count / 4);
        int avR = sorted.Take(maxClr).Sum(by => by.R);
        int avG = sorted.Take(maxClr).Sum(gc => gc.G);
        int avB = sorted.Take(maxClr).Sum(db => db.B);

        cl.sr = (double)avR / maxClr;
        cl.sg = (double)avG / maxClr;
        cl.sb = (double)avB / maxClr;
    }

    /// <summary>
    /// Breadth-first flood fill from the seed over 8-connected mask pixels not yet in the shared
    /// used array. Each neighbour is compared with the pixel it was reached from, not with the
    /// seed. A pixel is marked used when it is queued, so it can never be queued twice or claimed
    /// by a later cluster.
    /// </summary>
    private static ColorCluster GrowClusterByHsv(int px, int py, int jpgW, int jpgH, byte[] r, byte[,] bcls, bool[,] used, int i)
    {
        List<Point> queue = new List<Point>();
        ColorCluster UCs = new ColorCluster();
        UCs.objix = i;
        UCs.active = true;
        queue.Add(new Point(px, py));
        used[px, py] = true;
        while (queue.Count > 0)
        {
            Point P = queue[0];
            // The pixel's position and colour are added to the cluster's sums when it is dequeued.
            // The list is used as a FIFO queue by taking index 0.
            AddPixelToCluster(UCs, P.X, P.Y, r, jpgW * 3);
            queue.RemoveAt(0);
            byte HB, HG, HR;

            HR = r[P.Y * jpgW * 3 + P.X * 3];
            HG = r[P.Y * jpgW * 3 + P.X * 3 + 1];
            HB = r[P.Y * jpgW * 3 + P.X * 3 + 2];

            double HH, HS, HV;
            ColorConverter.RgbToHsv(HB, HG, HR, out HH, out HS, out HV);

            bool HWhite = ColorConverter.IsWhite(HB, HG, HR);

            for (int dx = -1; dx <= 1; dx++)
            {
                for (int dy = -1; dy <= 1; dy++)
                {
                    if (dx == 0 && dy == 0)
                        continue;
                    int nx = P.X + dx;
                    int ny = P.Y + dy;
                    if (nx >= 0 && ny >= 0 && nx < jpgW && ny < jpgH && bcls[nx, ny] == 1 && !used[nx, ny])
                    {
                        byte RB, RG, RR;

                        RR = r[ny * jpgW * 3 + nx * 3];
                        RG = r[ny * jpgW * 3 + nx * 3 + 1];
                        RB = r[ny * jpgW * 3 + nx * 3 + 2];

                        double RH, RS, RV;
                        ColorConverter.RgbToHsv(RB, RG, RR, out RH, out RS, out RV);

                        bool RWhite = ColorConverter.IsWhite(RB, RG, RR);

                        bool ok = false;
                        // When neither pixel is white per ColorConverter.IsWhite, the neighbour
                        // joins without any test. Otherwise hue must be within 15 degrees,
                        // counting wrap-around, and V and S within 0.15 each. Example: hues 355
                        // and 5 differ by 350, and 360 − 350 = 10 < 15, so they match.
                        if ((!HWhite && !RWhite))
                            ok = true;
                        else if ((Math.Abs(RH - HH) < 15 || 360 - Math.Abs(RH - HH) < 15) && Math.Abs(HV - RV) < 0.15 && Math.Abs(HS - RS) < 0.15)
                            ok = true;
                        if (ok)
                        {
                            used[nx, ny] = true;
                            queue.Add(new Point(nx, ny));
                        }
                    }
                }
            }
        }
        return UCs;
    }

    /// <summary>
    /// Scans columns, then rows. Every mask pixel not yet used seeds a new cluster, so the clusters
    /// are disjoint and together cover every mask pixel. Each cluster gets its stats right after it
    /// is grown, and i is stored as every cluster's objix.
    /// </summary>
    public static List<ColorCluster> FindColorClusters(byte[] r, byte[,] bncls, int jpgW, int jpgH, int i)
    {
        List<ColorCluster> clusterList = new List<ColorCluster>();
        bool[,] used = new bool[jpgW, jpgH];
        for (int x = 0; x < jpgW; x++)
        {
            for (int y = 0; y < jpgH; y++)
            {
                if (bncls[x, y] == 1 && !used[x, y])
                {
                    clusterList.Add(GrowClusterByHsv(x, y, jpgW, jpgH, r, bncls, used, i));
                    ComputeClusterStats(clusterList[clusterList.Count - 1]);
                }
            }
        }
        return clusterList;
    }

    /// <summary>
    /// Same scan as FindColorClusters, but growth goes through GrowClusterWithTracker. One
    /// MaxChannelTracker instance serves every cluster and receives each seed's colour through
    /// SetColor before that cluster grows.
    /// </summary>
    public static List<ColorCluster> FindClustersWithContext(byte[] r, byte[,] bcls, int jpgW, int jpgH, int i)
    {
        List<ColorCluster> clusterList = new List<ColorCluster>();
        bool[,] used = new bool[jpgW, jpgH];
        MaxChannelTracker tracker = new MaxChannelTracker();
        for (int x = 0; x < jpgW; x++)
        {
            for (int y = 0; y < jpgH; y++)
            {
                if (bcls[x, y] == 1 && !used[x, y])
                {
                    clusterList.Add(GrowClusterWithTracker(x, y, jpgW, jpgH, r, bcls, used, i, tracker));
                    ComputeClusterStats(clusterList[clusterList.Count - 1]);
                }
            }
        }
        return clusterList;
    }

    /// <summary>
    /// Grows clusters with one HueMatcher and sorts them by size, largest first. It then absorbs
    /// each small cluster into its only neighbour, where the small cluster has fewer than 30
    /// pixels, touches no unmasked pixel and touches exactly one other cluster. Absorbed clusters
    /// are removed, and stats are computed for the rest.
    /// </summary>
    public static List<ColorCluster> FindAndMergeClusters(byte[] r, byte[,] bncls, int jpgW, int jpgH, int i)
    {
        List<ColorCluster> clusterList = new List<ColorCluster>();
        bool[,] used = new bool[jpgW, jpgH];
        HueMatcher matcher = new HueMatcher();

        #region Творим кластеры
        for (int x = 0; x < jpgW; x++)
        {
            for (int y = 0; y < jpgH; y++)
            {
                if (bncls[x, y] == 1 && !used[x, y])
                {

                    clusterList.Add(GrowClusterWithTracker(x, y, jpgW, jpgH, r, bncls, used, i, matcher));
                }
            }
        }
        // After this sort, a lower index means an equal or larger cluster, so the lowest-index
        // root chosen later is a largest member of its group.
        clusterList = clusterList.OrderBy(gn => gn.clpix.Count).Reverse().ToList();
        if (clusterList.Count == 1) return clusterList;
        #endregion
        #region Добавляем к каждому пустую клеточку
        // map holds cluster index + 1 per pixel, with 0 for none.
        int[,] map = new int[jpgW, jpgH];
        for (int m = 0; m < clusterList.Count; m++)
        {
            ColorCluster cmax = clusterList[m];
            for (int q = 0; q < cmax.clpix.Count; q++)
            {
                int jh = cmax.clpix[q].X;
                int yh = cmax.clpix[q].Y;
                map[jh, yh] = m + 1;
            }
        }
        // mapper[m] counts, over unmasked pixels, their 4-neighbours that belong to cluster m. A
        // count of 0 means the cluster touches no unmasked pixel.
        int[] mapper = new int[clusterList.Count];
        for (int o = 0; o < jpgW; o++)
        {
            for (int u = 0; u < jpgH; u++)
            {
                if (bncls[o, u] == 0)
                {
                    for (int a = -1; a <= 1; a++)
                    {
                        for (int w = -1; w <= 1; w++)
                        {
                            if (Math.Abs(a) + Math.Abs(w) == 1)
                            {
                                int nx = o + a;
                                int ny = u + w;
                                if (nx >= 0 && ny >= 0 && nx < jpgW && ny < jpgH && map[nx, ny] > 0)
                                {
                                    mapper[map[nx, ny] - 1]++;
                                }
                            }
                        }
                    }
                }
            }
        }
        #endregion
        // jip[a,b] stays null until cluster a first touches cluster b. Null therefore means no
        // contact.
        List<Tuple<int, int, int, int>>[,] jip = new List<Tuple<int, int, int, int>>[clusterList.Count, clusterList.Count];
        #region Выписываем контакты
        for (int xx1 = 0; xx1 < jpgW; xx1++)
        {
            for (int yx1 = 0; yx1 < jpgH; yx1++)
            {
                if (map[xx1, yx1] > 0)
                {
                    int c11 = map[xx1, yx1] - 1;
                    for (int xx = -1; xx <= 1; xx++)
                    {
                        for (int yy = -1; yy <= 1; yy++)
                        {
                            if (Math.Abs(xx) + Math.Abs(yy) == 1)
                            {
                                int xxx = xx1 + xx;
                                int yyy = yx1 + yy;
                                // A contact is recorded only when the neighbour's label is larger,
                                // so each touching pair is stored once, under the lower index
                                // first.
                                if (xxx >= 0 && yyy >= 0 && xxx < jpgW && yyy < jpgH && map[xxx, yyy] > map[xx1, yx1])
                                {
                                    int c22 = map[xxx, yyy] - 1;
                                    AddContact(c11, c22, xx1, yx1, xxx, yyy, jip);
                                }
                            }
                        }
                    }
                }
            }
        }
        #endregion
        #region Выписываем точки-пустышки
        bool[,] bud = new bool[clusterList.Count, clusterList.Count];
        // URT is the size limit: only clusters with fewer than 30 pixels can be absorbed.
        int URT = 30;
        for (int q = 0; q < clusterList.Count; q++)
        {
            if (clusterList[q].clpix.Count < URT && mapper[q] == 0)
            {
                int снд = 0;
                int es = -1;
                for (int wy = 0; wy < clusterList.Count; wy++)
                {
                    // Both orientations are checked because jip keeps each pair only under the
                    // lower index first.
                    if (jip[q, wy] != null || jip[wy, q] != null)
                    {
                        снд++;
                        es = wy;
                    }
                }
                if (снд == 1)
                {
                    // Example: cluster 5 has 12 pixels, no unmasked neighbour and contact only
                    // with cluster 0, so bud links 0 and 5. The DFS from 0 then sets v[5] = 0, and
                    // cluster 0 absorbs cluster 5.
                    bud[es, q] = bud[q, es] = true;
                }
            }
        }
        #endregion
        #region Пытаемся понять во что они сложатся
        // v[k] will hold the root of k's connected component in bud, with −1 meaning not yet
        // visited.
        int[] v = new int[clusterList.Count];
        for (int i8m = 0; i8m < v.Length; i8m++)
        {
            v[i8m] = -1;
        }
        // Roots are tried in ascending order, so each component's root is its lowest index.
        for (int d = 0; d < v.Length; d++)
        {
            if (v[d] == -1)
            {
                DFS(d, d, bud, v);
            }
        }
        #endregion
        #region Собираем так, как оно указано выше
        for (int m = 0; m < v.Length; m++)
        {
            if (v[m] == m)
            {
                for (int i7m = 0; i7m < v.Length; i7m++)
                {
                    if (v[i7m] == m && i7m != m)
                    {
                        for (int j5m = 0; j5m < clusterList[i7m].clpix.Count; j5m++)
                        {
                            // The absorbed cluster's pixels are copied into the root before its
                            // sums are added. Means are rebuilt from the merged sums by the final
                            // ComputeClusterStats loop.
                            clusterList[m].clpix.Add(new PixelPoint(clusterList[i7m].clpix[j5m].X, clusterList[i7m].clpix[j5m].Y));
                        }
                        MergeClusterSums(clusterList[m], clusterList[i7m]);
                    }
                }
            }
            else
            {
                // Every cluster that is not a root has been copied into its root, so it is
                // deactivated and filtered out. An unlinked cluster is its own root and stays.
                clusterList[m].active = false;
            }
        }
        clusterList = clusterList.Where(cl => cl.active).ToList();
        #endregion
        for (int m = 0; m < clusterList.Count; m++) ComputeClusterStats(clusterList[m]);
        return clusterList;
    }

    /// <summary>
    /// Recursively writes root v into res for every cluster reachable from m through bud links.
    /// Recursion depth grows with the length of a chain of linked clusters.
    /// </summary>
    private static void DFS(int m, int v, bool[,] bud, int[] res)
    {
        res[m] = v;
        for (int l = 0; l < res.Length; l++)
        {
            if (bud[m, l] == true && res[l] == -1)
            {
                DFS(l, v, bud, res);
            }
        }
    }

    /// <summary>
    /// Adds only the coordinate and colour sums. The pixel list must be copied separately, and the
    /// means only change after ComputeClusterStats.
    /// </summary>
    private static void MergeClusterSums(ColorCluster main, ColorCluster additional)
    {
        main.x1 += additional.x1;
        main.y1 += additional.y1;

        main.r1 += additional.r1;
        main.g1 += additional.g1;
        main.b1 += additional.b1;
    }

    /// <summary>
    /// Creates the pair's contact list on first use and appends the two touching pixel positions as
    /// (x1, y1, x2, y2).
    /// </summary>
    private static void AddContact(int c11, int c22, int xx1, int yx1, int xxx, int yyy, List<Tuple<int, int, int, int>>[,] jip)
    {
        if (jip[c11, c22] == null)
        {
            jip[c11, c22] = new List<Tuple<int, int, int, int>>();
        }
        jip[c11, c22].Add(new Tuple<int, int, int, int>(xx1, yx1, xxx, yyy));
    }

    /// <summary>
    /// Flood fill like GrowClusterByHsv, but the matcher receives only the seed's colour through
    /// SetColor, and each 8-connected masked neighbour joins when MatchesColor accepts its bytes.
    /// Pixels are marked used when queued, so clusters that share the used array stay disjoint.
    /// </summary>
    public static ColorCluster GrowClusterWithTracker(int px, int py, int jpgW, int jpgH, byte[] r, byte[,] bcls, bool[,] used, int i, IColorMatcher w)
    {
        List<Point> queue = new List<Point>();
        ColorCluster UCs = new ColorCluster();
        UCs.objix = i;
        UCs.active = true;
        queue.Add(new Point(px, py));
        used[px, py] = true;
        byte HB, HG, HR;
        HR = r[py * jpgW * 3 + px * 3];
        HG = r[py * jpgW * 3 + px * 3 + 1];
        HB = r[py * jpgW * 3 + px * 3 + 2];
        w.SetColor(HB, HG, HR);

        while (queue.Count > 0)
        {
            Point P = queue[0];
            AddPixelToCluster(UCs, P.X, P.Y, r, jpgW * 3);
            queue.RemoveAt(0);
            for (int dx = -1; dx <= 1; dx++)
            {
                for (int dy = -1; dy <= 1; dy++)
                {
                    if (dx == 0 && dy == 0)
                        continue;
                    int nx = P.X + dx;
                    int ny = P.Y + dy;
                    if (nx >= 0 && ny >= 0 && nx < jpgW && ny < jpgH && bcls[nx, ny] == 1 && !used[nx, ny])
                    {
                        byte RB, RG, RR;

                        RR = r[ny * jpgW * 3 + nx * 3];
                        RG = r[ny * jpgW * 3 + nx * 3 + 1];
                        RB = r[ny * jpgW * 3 + nx * 3 + 2];
                        if (w.MatchesColor(RR, RG, RB))
                        {
                            used[nx, ny] = true;
                            queue.Add(new Point(nx, ny));
                        }
                    }
                }
            }
        }
        return UCs;
    }

    /// <summary>
    /// w3 is the byte stride, width × 3, and channels sit at blue +0, green +1, red +2. Example:
    /// width 100 gives w3 = 300, so pixel (4,2) gives sd = 2·300 + 12 = 612 and red is read at 614.
    /// The method only appends and accumulates; means are left to ComputeClusterStats.
    /// </summary>
    public static void AddPixelToCluster(ColorCluster cl, int xx, int yy, byte[] pix, int w3)
    {
        PixelPoint temp;
        temp.X = xx;
        temp.Y = yy;
        cl.clpix.Add(temp);

        cl.x1 += xx;
        cl.y1 += yy;

        int sd = yy * w3 + xx * 3;
        cl.r1 += pix[sd + 2];
        cl.g1 += pix[sd + 1];
        cl.b1 += pix[sd];
    }

    /// <summary>
    /// Repeatedly merges the pair of groups whose contacts most often pass colDist, measured as the
    /// ratio of qualifying contacts to all contacts, while that ratio exceeds 0.15. Each group's
    /// representative then absorbs its members through ColorClusterAnalyzer.AbsorbCluster, and the
    /// member lists from clusterEquInClustersLst are regrouped to match. clusterEquInClustersLst
    /// must have an entry for every input cluster.
    /// </summary>
    public static List<ColorCluster> MergeClusterGroups(List<ColorCluster> clusterList, int jpgW, int jpgH, int MinClusterSize, byte[] r, ref List<List<ColorCluster>> clusterEquInClustersLst, byte[] pix, byte colDist)
    {
        int[,] img = new int[jpgW, jpgH];
        for (int i = 0; i < clusterList.Count; i++)
        {
            for (int j = 0; j < clusterList[i].clpix.Count; j++)
            {
                img[clusterList[i].clpix[j].X, clusterList[i].clpix[j].Y] = i + 1;
            }
        }
        int NoC = clusterList.Count;
        int[,] joined = new int[NoC, NoC];
        // cdist[a,b] counts the subset of joined[a,b] contacts where the first byte of pix at
        // either pixel is at least colDist. It is incremented together with joined, so cdist never
        // exceeds joined.
        int[,] cdist = new int[NoC, NoC];

        for (int x = 0; x < jpgW; x++)
        {
            for (int y = 0; y < jpgH; y++)
            {
                if (img[x, y] > 0)
                {
                    for (int xx = -1; xx <= 1; xx++)
                    {
                        for (int yy = -1; yy <= 1; yy++)
                        {
                            if (Math.Abs(xx) + Math.Abs(yy) == 1)
                            {
                                int xxx = x + xx;
                                int yyy = y + yy;
                                if (xxx >= 0 && xxx < jpgW && yyy >= 0 && yyy < jpgH && img[xxx, yyy] > 0 &&
                                    img[x, y] != img[xxx, yyy])
                                {
                                    joined[img[x, y] - 1, img[xxx, yyy] - 1]++;
                                    joined[img[xxx, yyy] - 1, img[x, y] - 1]++;
                                    if (pix[y * jpgW * 3 + x * 3] >= colDist || pix[yyy * jpgW * 3 + xxx * 3] >= colDist)
                                    {
                                        cdist[img[x, y] - 1, img[xxx, yyy] - 1]++;
                                        cdist[img[xxx, yyy] - 1, img[x, y] - 1]++;
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }
        int[] Union = new int[NoC];
        for (int i = 0; i < NoC; i++)
        {
            Union[i] = i;
        }
        while (true)
        {
            // max_j starts at 1 so the first pair with any qualifying contact wins the
            // cross-multiplied comparison.
            int max_rso = 0, max_j = 1, max_i = -1, max_ii = -1;
            for (int i = 0; i < NoC; i++)
            {
                if (Union[i] == i)
                {
                    for (int j = i + 1; j < NoC; j++)
                    {
                        if (Union[j] == j)
                        {
                            // mtp and mtj total cdist and joined over every member pair of the two
                            // groups, so each round costs about NoC⁴ steps.
                            int mtp = 0, mtj = 0;
                            for (int ia = 0; ia < NoC; ia++)
                            {
                                if (Union[ia] == i)
                                {
                                    for (int ij = 0; ij < NoC; ij++)
                                    {
                                        if (Union[ij] == j)
                                        {
                                            mtp += cdist[ia, ij];
                                            mtj += joined[ia, ij];
                                        }
                                    }
                                }
                            }
                            // Compares mtp/mtj with max_rso/max_j by cross-multiplying, which
                            // avoids division. Example: best 3/10 and candidate 5/12 give 3·12 =
                            // 36 < 5·10 = 50, so the candidate (≈0.417) wins. Non-touching pairs
                            // have mtp = 0 and can never win.
                            if (max_rso * mtj < mtp * max_j)
                            {
                                max_rso = mtp;
                                max_j = mtj;
                                max_i = Union[i];
                                max_ii = Union[j];
                            }
                        }
                    }
                }
            }
            // max_i stays −1 when no pair has a qualifying contact. Only one pair is merged per
            // round, and the scan then restarts.
            if (max_i != -1 && (double)max_rso / max_j > 0.15)
            {
                for (int i = 0; i < NoC; i++)
                {
                    if (Union[i] == max_ii)
                    {
                        Union[i] = max_i;
                    }
                }
            }
            else
                break;
        }
        List<List<ColorCluster>> cPIC = new List<List<ColorCluster>>();
        List<ColorCluster> otv = new List<ColorCluster>();
        for (int i = 0; i < NoC; i++)
        {
            if (Union[i] == i)
            {
                List<ColorCluster> temp = new List<ColorCluster>();
                for (int j = 0; j < NoC; j++)
                {
                    if (Union[j] == i && j != i)
                    {
                        ColorClusterAnalyzer.AbsorbCluster(clusterList[i], clusterList[j]);
                        temp.AddRange(clusterEquInClustersLst[j]);
                    }
                }
                otv.Add(clusterList[i]);
                cPIC.Add(temp);
            }
        }
        clusterEquInClustersLst = cPIC;
        return otv;
    }

    /// <summary>
    /// Sums the first byte of pix over each row's mask pixels and slides a 3-row window down the
    /// rows, keeping the window with the largest sum. The window's start row must leave between 30%
    /// and 60% of the mask's height below it. The mask is cut after the window's middle row into a
    /// top and a bottom cluster, whose pixels and sums come from r.
    /// </summary>
    public static List<ColorCluster> SplitClusterByColumn(byte[] r, byte[,] bncls, int jpgW, int jpgH, int i, byte[] pix)
    {
        int sum = 0;
        int[] vvH = new int[jpgH];
        // sH and fV become the first and last rows that contain mask pixels. Both stay −1 for an
        // empty mask, and then no window sum is positive, so null is returned.
        int sH = -1, fV = -1;
        for (int y = 0; y < jpgH; y++)
        {
            for (int x = 0; x < jpgW; x++)
            {
                if (bncls[x, y] == 1)
                {
                    vvH[y] += pix[y * jpgW * 3 + x * 3];
                    fV = y;
                    if (sH == -1) sH = y;
                }
            }
        }
        // The loop reads rows 0 to 2 unconditionally, so jpgH must be at least 3.
        for (int y = 0; y < 3; y++)
        {
            sum += vvH[y];
        }
        int max = 0, maxi = -1;
        for (int y = 1; y < jpgH - 2; y++)
        {
            // The window at y covers rows y to y+2: row y+2 enters and row y−1 leaves.
            sum += vvH[y + 2] - vvH[y - 1];
            if (sum > max)
            {
                // ts is the fraction of the mask's height below y. Example: mask rows 10 to 50 and
                // y = 30 give 20/40 = 0.5, which is accepted, while y = 20 gives 0.75, which is
                // rejected. The numerator is a double, so a one-row mask divides by zero without
                // throwing and fails the test.
                double ts = (double)(fV - y) / (fV - sH);
                if (ts > 0.3 && ts < 0.6)
                {
                    max = sum;
                    maxi = y + 1;
                }
            }
        }
        if (max > 0)
        {
            ColorCluster q = new ColorCluster();
            ColorCluster p2 = new ColorCluster();
            q.active = p2.active = true;
            q.objix = p2.objix = i;
            for (int y = 0; y <= maxi; y++)
            {
                for (int x = 0; x < jpgW; x++)
                {
                    if (bncls[x, y] == 1)
                    {
                        AddPixelToCluster(q, x, y, r, jpgW * 3);
                    }
                }
            }
            for (int y = maxi + 1; y < jpgH; y++)
            {
                for (int x = 0; x < jpgW; x++)
                {
                    if (bncls[x, y] == 1)
                    {
                        AddPixelToCluster(p2, x, y, r, jpgW * 3);
                    }
                }
            }
            ComputeClusterStats(q);
            ComputeClusterStats(p2);
            return new List<ColorCluster>() { q, p2 };
        }
        // Returned when no window inside the height band had a positive sum.
        return (null);
    }

    /// <summary>
    /// Sweeps rows top to bottom, moving each row's pixel count and V total from the lower part to
    /// the upper part. Among rows where the upper part holds 30% to 60% of the mask pixels, it
    /// picks the one with the largest gap between mean V above and below. The cut falls after that
    /// row. Because of that band, both parts are non-empty wherever means are compared.
    /// </summary>
    public static List<ColorCluster> SplitClusterByRow(byte[] r, byte[,] bncls, int jpgW, int jpgH, int i)
    {
        double sum_res_w = 0, sum_res_b = 0;
        double sum_count_w = 0, sum_count_b = 0;
        double max_diff = 0;
        int max_diff_pos = -1;
        int sum_count = 0;
        for (int x = 0; x < jpgW; x++)
        {
            for (int y = 0; y < jpgH; y++)
            {
                if (bncls[x, y] == 1)
                {
                    sum_count++;
                    byte B, G, R;
                    R = r[y * jpgW * 3 + x * 3 + 2];
                    G = r[y * jpgW * 3 + x * 3 + 1];
                    B = r[y * jpgW * 3 + x * 3];
                    double H, S, V;
                    ColorConverter.RgbToHsv(R, B, G, out H, out S, out V);
                    sum_res_b += V;
                }
            }
        }
        // Before the sweep, the lower part holds every mask pixel and its total V from the first
        // pass.
        sum_count_b = sum_count;
        for (int y = 0; y < jpgH; y++)
        {
            double sum_temp_res = 0;
            int cur_count = 0;
            for (int x = 0; x < jpgW; x++)
            {
                if (bncls[x, y] == 1)
                {
                    byte B, G, R;
                    R = r[y * jpgW * 3 + x * 3 + 2];
                    G = r[y * jpgW * 3 + x * 3 + 1];
                    B = r[y * jpgW * 3 + x * 3];
                    double H, S, V;
                    ColorConverter.RgbToHsv(R, B, G, out H, out S, out V);
                    sum_temp_res += V;
                    cur_count++;
                }
            }
            sum_count_w += cur_count;
            sum_count_b -= cur_count;
            sum_res_w += sum_temp_res;
            sum_res_b -= sum_temp_res;
            // With an empty mask, sum_count is 0 and the double division gives NaN, so every
            // comparison fails and null is returned.
            if (sum_count_w / sum_count > 0.3 && sum_count_w / sum_count < 0.6 && Math.Abs(sum_res_w / sum_count_w - sum_res_b / sum_count_b) > max_diff)
            {
                max_diff = Math.Abs(sum_res_w / sum_count_w - sum_res_b / sum_count_b);
                max_diff_pos = y;
            }
        }
        // Returned when no row put the upper share inside the band.
        if (max_diff_pos == -1)
            return null;
        ColorCluster UCs = new ColorCluster();
        ColorCluster UCs_2 = new ColorCluster();
        UCs.active = UCs_2.active = true;
        UCs.objix = UCs_2.objix = i;
        for (int y = 0; y <= max_diff_pos; y++)
        {
            for (int x = 0; x < jpgW; x++)
            {
                if (bncls[x, y] == 1)
                {
                    AddPixelToCluster(UCs, x, y, r, jpgW * 3);
                }
            }
        }
        for (int y = max_diff_pos + 1; y < jpgH; y++)
        {
            for (int x = 0; x < jpgW; x++)
            {
                if (bncls[x, y] == 1)
                {
                    AddPixelToCluster(UCs_2, x, y, r, jpgW * 3);
                }
            }
        }
        ComputeClusterStats(UCs);
        ComputeClusterStats(UCs_2);
        return new List<ColorCluster>() { UCs, UCs_2 };
    }
}
