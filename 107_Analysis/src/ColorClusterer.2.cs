/*
 * Partitions a set of colour clusters and derives cluster colours from the image's pixels. Byte
 * images are read as 3 bytes per pixel in blue, green, red order, with the row stride passed
 * separately. SplitClusters builds a hop-distance matrix with adjacency, weights neighbouring
 * cluster pairs by ColorDistance and proximity, and cuts the set along the eigenvector of the
 * graph Laplacian. It recurses into the larger side until one side covers roughly half of MaxArea.
 * MergeClusters combines clusters through AbsorbCluster and sets the result's colour with the list
 * overload of countmaxcolor.
 */
using Gardalor.Analysis;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
public class ColorClusterer
{
    /// <summary>
    /// Squared (16) and divided into the squared hop distance, so a pair that touches keeps a
    /// factor of exp(-1/16), about 0.94.
    /// </summary>
    public const double DecayDivisor = 4;
    public const double ColorSigma = 1;
    /// <summary>
    /// Compared against integer hop counts, so only pairs at distance 0 or 1 pass this test.
    /// </summary>
    public const double EdgeThreshold = 1.1; // -- Spatial distance

    /// <summary>
    /// Fills D with hop counts between clusters, where D[i,j] is 1 when some pixels of i and j are
    /// 8-neighbours. Longer paths are found through chains of touching clusters, and a pair with no
    /// connecting chain keeps Big.
    /// </summary>
    private static void adjacency(List<ColorCluster> clusters, int w, int h, int ch, byte[] im,out int[,] D)
    {
        // Holds cluster index + 1 per pixel, so 0 means the pixel belongs to no cluster. If a
        // pixel appears in several clusters, the later cluster's label wins.
        int[,] labels = new int[w, h];
        int N;
        // Chosen so that Big + Big = 2147483646 still fits in an int, which keeps the relaxation
        // sums below from overflowing.
        int Big = 1073741823;


        for(int i = 0;i<clusters.Count;i++)
        {
           for(int j=0;j<clusters[i].clpix.Count;j++)
           {
               labels[clusters[i].clpix[j].ix, clusters[i].clpix[j].y] = i+1;
           }
        }
        N = clusters.Count;

        D = new int[N, N];
        for (int i = 0; i < N; i++)
        {
            for (int j = 0; j < N; j++)
            {
                if (i != j)
                    D[i, j] = Big;
                else
                    D[i, j] = 0;
            }
        }

        // Marks each pair of different labels found in a pixel's 3x3 neighbourhood. The neighbour
        // pixel makes the same check back, so both D[i,j] and D[j,i] get set.
        for (int i = 0; i < w; i++)
        {
            for (int j = 0; j < h; j++)
            {
                if (labels[i, j] > 0)
                {
                    for (int k = -1; k <= 1; k++)
                    {
                        for (int l = -1; l <= 1; l++)
                        {
                            int a = i + k;
                            int b = j + l;
                            if (a >= 0 && a < w && b >= 0 && b < h)
                            {
                                if (labels[a, b] > 0 && labels[a, b] != labels[i, j])
                                {
                                    D[labels[i, j] - 1, labels[a, b] - 1] = 1;
                                }
                            }
                        }
                    }
                }
            }
        }

        // Relaxes every pair through each intermediate cluster k. For example, if A touches B and
        // B touches C, then D[A,C] becomes 1 + 1 = 2.
        for (int k = 0; k < N; k++)
        {
            for (int i = 0; i < N; i++)
            {
                for (int j = 0; j < N; j++)
                {
                    D[i,j] = Math.Min(D[j,i],D[i, k] + D[k, j]);
                }
            }
        }

        return;
    }

    /// <summary>
    /// Returns the mean colour of the cluster's pixels that fall in its most common hue class. A
    /// pixel whose classification sets several flags counts toward each of those classes.
    /// </summary>
    public static Color countmaxcolor(ColorCluster z, byte[] byteArray_2, int ch)
    {
        int maxRO = 0, maxOR = 0, maxYO = 0, maxYG = 0, maxGY = 0, maxGC = 0, maxNO = 0;

        int count = z.clpix.Count;
        ColorClassification[] cpHue = new ColorClassification[count];
        for (int j = 0; j < count; j++)
        {
            // ch acts as the row stride in bytes. For example, with ch = 300, pixel (ix = 2, y =
            // 1) starts at byte 300 + 6 = 306.
            int I = ch * z.clpix[j].y + z.clpix[j].ix * 3;
            byte B = byteArray_2[I];
            byte G = byteArray_2[I + 1];
            byte R = byteArray_2[I + 2];
            ColorClassification HUE = ColorConverter.HueType(R, G, B);
            cpHue[j] = HUE;
            if (HUE.RO)
                maxRO++;
            if (HUE.OR)
                maxOR++;
            if (HUE.YO)
                maxYO++;
            if (HUE.YG)
                maxYG++;
            if (HUE.GY)
                maxGY++;
            if (HUE.GC) 
                maxGC++;
            if (HUE.NO)
                maxNO++;       
        }

        bool RO = false, OR = false, YO = false, YG = false, GY = false, GC = false, other = false;
        // The classes are tested in the fixed order RO, OR, YO, YG, GY, GC, so a tie goes to the
        // earlier class. Only when none of them is at least as large as all the others does NO
        // ("other") win.
        if (maxRO >= maxOR && maxRO >= maxYO && maxRO >= maxYG && maxRO >= maxGY && maxRO >= maxGC && maxRO >= maxNO)
        {
            RO = true;
        }
        else if (maxOR >= maxRO && maxOR >= maxYO && maxOR >= maxYG && maxOR >= maxGY && maxOR >= maxGC && maxOR >= maxNO)
        {
            OR = true;
        }
        else if (maxYO >= maxOR && maxYO >= maxRO && maxYO >= maxYG && maxYO >= maxGY && maxYO >= maxGC && maxYO >= maxNO)
        {
            YO = true;
        }
        else if (maxYG >= maxOR && maxYG >= maxYO && maxYG >= maxRO && maxYG >= maxGY && maxYG >= maxGC && maxYG >= maxNO)
        {
            YG = true;
        }
        else if (maxGY >= maxOR && maxGY >= maxYO && maxGY >= maxYG && maxGY >= maxRO && maxGY >= maxGC && maxGY >= maxNO)
        {
            GY = true;
        }
        else if (maxGC >= maxRO && maxGC >= maxOR && maxGC >= maxYO && maxGC >= maxYG && maxGC >= maxGY && maxGC >= maxNO)
        {
            GC = true;
        }
        else
        {
            other = true;
        }


        double sumB = 0;
        double sumG = 0;
        double sumR = 0;
        double sumI = 0;
        for (int j = 0; j < count; j++)
        {
            int I = ch * z.clpix[j].y + z.clpix[j].ix * 3;
            byte B = byteArray_2[I];
            byte G = byteArray_2[I + 1];
            byte R = byteArray_2[I + 2];
            ColorClassification HUE = cpHue[j];
            if ((HUE.RO && RO) || (HUE.OR && OR) || (HUE.YO && YO) || (HUE.YG && YG) || (HUE.GY && GY) || (HUE.GC && GC) || (HUE.NO && other) )
            {
                // Despite the names, sumB gathers the red byte and sumR the blue byte. They are
                // passed as the red and blue arguments of FromArgb respectively, so the channels
                // come out in the right places.
                sumB += R;
                sumG += G;
                sumR += B;
                sumI++;
            }
        }
        return Color.FromArgb(255,
                (byte)Math.Round(sumB / sumI),
                (byte)Math.Round(sumG / sumI),
                (byte)Math.Round(sumR / sumI)
                );
    }
    /// <summary>
    /// Picks the dominant hue class by weighting each cluster's Hue flags with its pixel count. It
    /// then divides the summed r1/g1/b1 of the clusters in that class by their summed pixel counts.
    /// </summary>
    public static Color countmaxcolor(List<ColorCluster> z)
    {
        int maxRO = 0, maxOR = 0, maxYO = 0, maxYG = 0, maxGY = 0, maxGC = 0, maxNO = 0;
        for (int i = 0; i < z.Count; i++)
        {
            if (z[i].Hue.RO)
                maxRO += z[i].clpix.Count;
            if (z[i].Hue.OR)
                maxOR += z[i].clpix.Count;
            if (z[i].Hue.YO)
                maxYO += z[i].clpix.Count;
            if (z[i].Hue.YG)
                maxYG += z[i].clpix.Count;
            if (z[i].Hue.GY)
                maxGY += z[i].clpix.Count;
            if (z[i].Hue.GC)
                maxGC += z[i].clpix.Count;
            if (z[i].Hue.NO)
                maxNO += z[i].clpix.Count;
        }

        bool RO = false, OR = false, YO = false, YG = false, GY = false, GC = false, other = false;
        if (maxRO >= maxOR && maxRO >= maxYO && maxRO >= maxYG && maxRO >= maxGY && maxRO >= maxGC && maxRO >= maxNO)
        {
            RO = true;
        }
        else if (maxOR >= maxRO && maxOR >= maxYO && maxOR >= maxYG && maxOR >= maxGY && maxOR >= maxGC && maxOR >= maxNO)
        {
            OR = true;
        }
        else if (maxYO >= maxOR && maxYO >= maxRO && maxYO >= maxYG && maxYO >= maxGY && maxYO >= maxGC && maxYO >= maxNO)
        {
            YO = true;
        }
        else if (maxYG >= maxOR && maxYG >= maxYO && maxYG >= maxRO && maxYG >= maxGY && maxYG >= maxGC && maxYG >= maxNO)
        {
            YG = true;
        }
        else if (maxGY >= maxOR && maxGY >= maxYO && maxGY >= maxYG && maxGY >= maxRO && maxGY >= maxGC && maxGY >= maxNO)
        {
            GY = true;
        }
        else if (maxGC >= maxRO && maxGC >= maxOR && maxGC >= maxYO && maxGC >= maxYG && maxGC >= maxGY && maxGC >= maxNO)
        {
            GC = true;
        }
        else
        {
            other = true;
        }


        double sumB = 0;
        double sumG = 0;
        double sumR = 0;
        double sumI = 0;
        for (int i = 0; i < z.Count; i++)
        {

            // Clusters are included whole or not at all, so a cluster whose Hue sets the winning
            // flag brings all of its pixels into the average.
            if ((z[i].Hue.RO && RO) || (z[i].Hue.OR && OR) || (z[i].Hue.YO && YO) || (z[i].Hue.YG && YG) || (z[i].Hue.GY && GY) || (z[i].Hue.GC && GC) || (z[i].Hue.NO && other))
            {
                sumB += z[i].b1;
                sumG += z[i].g1;
                sumR += z[i].r1;
                sumI += z[i].clpix.Count;
            }
        }
        return Color.FromArgb(255,
                (byte)Math.Round(sumR / sumI),
                (byte)Math.Round(sumG / sumI),
                (byte)Math.Round(sumB / sumI)
                );
    }
    /// <summary>
    /// Builds one active cluster with the given ID from all clusters in z, leaving z's clusters
    /// themselves unmodified here.
    /// </summary>
    public static ColorCluster MergeClusters(List<ColorCluster> z, int ID)
    {
        ColorCluster ret = new ColorCluster();
        ret.objix = ID;
        ret.active = true;

        for (int i = 0; i < z.Count; i++)
        {
            AbsorbCluster(ret, z[i]);
        }
        // Compress runs only after every pixel and channel sum has been absorbed. The colour is
        // taken from z's hue flags rather than from the merged cluster's.
        ColorSegmenter.Compress(ret);
        ret.Maxclustercolor = countmaxcolor(z);
        return ret;
    }
    /// <summary>
    /// Rounds both colours to bytes and compares them in HSV, using one of three formulas depending
    /// on how many of the two colours are gray. Hue is in degrees, so it is converted to radians
    /// for Sin/Cos.
    /// </summary>
    public static double ColorDistance(double B1, double G1, double R1, double B2, double G2, double R2)
    {
        byte BB1 = (byte)Math.Round(B1);
        byte GG1 = (byte)Math.Round(G1);
        byte RR1 = (byte)Math.Round(R1);
        byte BB2 = (byte)Math.Round(B2);
        byte GG2 = (byte)Math.Round(G2);
        byte RR2 = (byte)Math.Round(R2);

        bool izv1 = ColorConverter.IsGray(BB1, GG1, RR1);
        bool izv2 = ColorConverter.IsGray(BB2, GG2, RR2);
        double hue1, saturation1, value1, hue2, saturation2, value2;
        ColorConverter.RGBToHSV(BB1, GG1, RR1,out hue1, out saturation1, out value1);
        ColorConverter.RGBToHSV(BB2, GG2, RR2, out hue2, out saturation2, out value2);
        if (izv1 && izv2)
        {
            // With no hue to compare, only value counts, tripled. For example, a value gap of 0.3
            // gives 0.09 * 3 = 0.27.
            return Math.Pow(value2 - value1, 2) * 3;
        }
        else if (!izv1 && !izv2)
        {
            // Squared Euclidean distance in the HSV cone: each colour is placed at (v*s*sin h,
            // v*s*cos h) with height v. Low saturation or low value therefore brings colours close
            // whatever their hue.
            return Math.Pow(value2 - value1, 2) +
                Math.Pow(value1 * saturation1 * Math.Sin(hue1 * Math.PI / 180) - value2 * saturation2 * Math.Sin(hue2 * Math.PI / 180), 2) +
                Math.Pow(value1 * saturation1 * Math.Cos(hue1 * Math.PI / 180) - value2 * saturation2 * Math.Cos(hue2 * Math.PI / 180), 2);

        }
        else
        {
            // Exactly one colour is gray, so hue is ignored. The saturation gap, weighted 2,
            // stands in for the hue terms.
            return Math.Pow(value2 - value1, 2) + 2 * Math.Pow(saturation2 - saturation1, 2);
        }

    }

    /// <summary>
    /// Appends copies of cl1's pixel points to cl and adds cl1's running sums (x1, y1, r1, g1, b1)
    /// into cl's. cl1 is not changed, and cl's other fields are left for the caller to recompute.
    /// </summary>
    public static void AbsorbCluster(ColorCluster cl, ColorCluster cl1)
    {
        for (int i = 0; i < cl1.clpix.Count; i++)
        {
            cl.clpix.Add(new PixelPoint(cl1.clpix[i].ix, cl1.clpix[i].y));
        }
        cl.x1 += cl1.x1;
        cl.y1 += cl1.y1;
        cl.r1 += cl1.r1;
        cl.g1 += cl1.g1;
        cl.b1 += cl1.b1;
    }
    /// <summary>
    /// True when one hue group holds more than 60% of the pixels. The group is judged from each
    /// cluster's mean colour and weighted by pixel count. RO through GC come from HueType, while
    /// blue and the gray/white group come from HueType3.
    /// </summary>
    private static bool findEnoughMainHue(int ch, List<ColorCluster> b)
    {
        const double threshold = 0.6;
        if (ch > 1)
        {
            double maxRO = 0;
            double maxOR = 0;
            double maxYO = 0;
            double maxYG = 0;
            double maxGY = 0;
            double maxGC = 0;
            double maxBlue = 0;
            double maxGray = 0;
            double count = 0;
            foreach (var item in b)
            {
                ColorClassification hue = ColorClassifier.HueType((byte)Math.Round(item.sr), (byte)Math.Round(item.sg), (byte)Math.Round(item.sb));
                ColorClassification hue1 = ColorClassifier.HueType3((byte)Math.Round(item.sr), (byte)Math.Round(item.sg), (byte)Math.Round(item.sb));
                if (hue.RO) maxRO += item.clpix.Count;
                if (hue.OR) maxOR += item.clpix.Count;
                if (hue.YO) maxYO += item.clpix.Count;
                if (hue.YG) maxYG += item.clpix.Count;
                if (hue.GY) maxGY += item.clpix.Count;
                if (hue.GC) maxGC += item.clpix.Count;
                if (hue1.Blue) maxBlue += item.clpix.Count;
                if (hue1.NO || hue1.GrayLow || hue1.White) maxGray += item.clpix.Count;
                count += item.clpix.Count;
            }
            var hues = new double[] { maxRO, maxOR, maxYO, maxYG, maxGY, maxGC, maxBlue, maxGray };
            Array.Sort(hues);
            // For example, 700 RO pixels out of 1000 gives 0.7 > 0.6, so the result is true. With
            // no pixels at all, 0/0 is NaN, the comparison is false, and so is the result.
            return (hues[hues.Length - 1] / count) > threshold;
        }
        return false;
    }
    /// <summary>
    /// Only runs when the total pixel count is under half of W. It then groups adjacent copies of
    /// the clusters and returns true if exactly one of them exceeds a tenth of that total.
    /// </summary>
    private static bool tryToFindHugeColorCluster(int ch, List<ColorCluster> variable, int W, int H, int step, byte[] byteArray_2 )
    {
        double maxsumm = 0;
        for (int i = 0; i < variable.Count; i++)
        {
            maxsumm += variable[i].clpix.Count;
        }
        if (maxsumm / (double)W < 0.5)
        {
            List<List<ColorCluster>> groups;
            List<ColorCluster> va = new List<ColorCluster>();
            for (int i = 0; i < variable.Count; i++)
            {
                va.Add(new ColorCluster(variable[i]));
            }
            {
                ColorSegmenter.GroupAdjacent(va, H, step, 1, byteArray_2, out groups);
                {

                    int clrs = 0;
                    for (int i = 0; i < va.Count; i++)
                    {
                        // For example, with 900 pixels in total the bar is 90, so one cluster of
                        // 500 pixels and several of 60 counts as a single huge cluster.
                        if (va[i].clpix.Count > maxsumm / 10)
                        {
                            clrs++;
                        }
                    }
                    if (clrs == 1)
                        return true;
                }
            }
        }
        return false;

    }
    /// <summary>
    /// Spectral bipartition: clusters are nodes, and only directly touching pairs get an edge
    /// weight. Clusters are ordered by the first eigenvector of the Laplacian whose eigenvalue is
    /// non-zero, and the best cut along that order is kept. Returns null when no usable split or no
    /// acceptable side is found.
    /// </summary>
    public static List<ColorCluster> SplitClusters(List<ColorCluster> ch, int W, int H, int step, byte[] byteArray_2, int HueCount, int DesiredCount, int MaxArea)
    {
        ch = ch.Where(gs => gs.active).ToList();
        int N = ch.Count;
        int[,] D;
        adjacency(ch, W, H, step, byteArray_2, out D);
        double[,] W1 = new double[N, N];

        for (int i = 0; i < N; i++)
        {
            ColorCluster a = ch[i];
            for (int j = i+1; j < N; j++)
            {
                ColorCluster b = ch[j];
                double ha1, hs1, hv1, ha2, hs2, hv2;
                ColorConverter.RGBToHSV((byte)Math.Round(a.sr), (byte)Math.Round(a.sg), (byte)Math.Round(a.sb), out ha1, out hs1, out hv1);
                ColorConverter.RGBToHSV((byte)Math.Round(b.sr), (byte)Math.Round(b.sg), (byte)Math.Round(b.sb), out ha2, out hs2, out hv2);
                double sd3 = ColorDistance(a.sr,a.sg,a.sb,b.sr,b.sg,b.sb);
                double sd1 = Math.Pow(D[i, j], 2);
                // W1 is symmetric with a zero diagonal. For example, a touching pair at colour
                // distance 0.5 gets exp(-0.5) * exp(-1/16), about 0.607 * 0.939, or 0.570.
                W1[i, j] = W1[j, i] = Math.Exp(-sd3 / ColorSigma) * ((D[i, j] < EdgeThreshold) ? Math.Exp(-sd1 / (DecayDivisor * DecayDivisor)) : 0);
            }
        }
        double[] DiagW1 = new double[N];
        for (int i = 0; i < N; i++)
        {
            for (int j = 0; j < N; j++)
            {
                DiagW1[i] += W1[i, j];
            }
        }
        double[,] Q = new double[N, N];
        for (int i = 0; i < N; i++)
        {
            for (int j = 0; j < N; j++)
            {
                if (i == j)
                {
                    // Builds the graph Laplacian, degree minus weight. Since W1[i,i] is 0, the
                    // diagonal is just the degree.
                    Q[i, j] = DiagW1[i] - W1[i, j];
                }
                else
                {
                    Q[i, j] = -W1[i, j];
                }
            }
        }
        double[,] vectors;
        double[,] reals;
        EigenSolver.GetEigensystem(Q, out reals, out vectors);
        int[] I = new int[N];
        for (int i = 0; i < N; i++) I[i] = i;
        int[] I2 = I.OrderBy(o => reals[o, 0]).ToArray();
        int y = 0;
        // Skips the near-zero eigenvalues, one per connected group of clusters, to reach the
        // vector that orders clusters across the weakest links.
        while (y < N && (Math.Abs(reals[I2[y], 0]) < 0.00001))
        {
            y++;
        }
        // Covers an empty list, a single cluster (whose Laplacian is [0]), and clusters with no
        // edges between them.
        if (y == N) return null;
        double[] X = new double[N];
        for (int i = 0; i < N; i++)
        {
            X[i] = vectors[i, I2[y]];
        }
        List<Tuple<double, int>> X1 = new List<Tuple<double, int>>();
        for (int i = 0; i < N; i++)
        {
            X1.Add(new Tuple<double, int>(X[i], i));
        }
        X1 = X1.OrderBy(gt => gt.Item1).ToList();
        double fSC = ch.Sum(gx => gx.clpix.Count);
        double Total = ch[X1[0].Item2].clpix.Count;
        double Part = fSC - Total;
        // f1 is the cut weight between the prefix of the ordering and the rest, starting from the
        // first cluster alone, whose cut equals its degree. g and h are the two denominators of
        // the score A. h starts as the total edge weight.
        double g, f1 = g = DiagW1[X1[0].Item2];
        double h = 0;
        for (int i = 0; i < N; i++)
        {
            for (int j = i+1; j < N; j++)
                h+= W1[i, j];
        }
        
        double A = f1 / g + f1 / h;
        int minIndex = 0;

        // Stops at N-2, so the right side always keeps at least one cluster. minIndex 0 stands for
        // the first cluster alone on the left.
        for (int index = 1; index<N-1;index++)
        {
            Total += ch[X1[index].Item2].clpix.Count;
            Part -= ch[X1[index].Item2].clpix.Count;
            double sumX = 0;
            double sumD = 0;

            for (int j = index+1; j < N; j++)
            {
                sumX += W1[X1[index].Item2, X1[j].Item2];
            }
            for (int i = 0; i < index; i++)
                sumD += W1[X1[index].Item2, X1[i].Item2];
            // Moving a cluster to the left adds its edges to later clusters and removes its edges
            // to earlier ones. For example, weights of 0.3 forward and 0.5 backward take a cut of
            // 0.8 to 0.6.
            f1 = f1 +sumX - sumD;
            g+=sumX;
            h -=sumD;

            double A1 = f1 / g + f1 / h;
            if (A1 < A)
            {
                A = A1;
                minIndex = index;
            }
        }
        List<ColorCluster> up = new List<ColorCluster>();
        List<ColorCluster> down = new List<ColorCluster>();
        double Count1 = 0;
        double Count2 = 0;
        for (int i = 0; i <= minIndex; i++)
        {
            up.Add(ch[X1[i].Item2]);
            Count1 += ch[X1[i].Item2].clpix.Count;
        }
        for (int i = minIndex + 1; i < N; i++)
        {
            down.Add(ch[X1[i].Item2]);
            Count2 += ch[X1[i].Item2].clpix.Count;
        }
        // A side is accepted when its pixel count is within 30%-70% of MaxArea, with up checked
        // first. For example, with MaxArea 1000, Count1 = 600 gives |0.5 - 0.6| = 0.1 < 0.2.
        if (Math.Abs(0.5 - Count1 / MaxArea) < 0.2)
        {
            return up;
        }
        else if (Math.Abs(0.5 - Count2 / MaxArea) < 0.2)
        {
            return down;
        }
        else if (Count1 > MaxArea / 2)
        {
            return SplitClusters(up, W, H, step, byteArray_2, HueCount + 1, DesiredCount, MaxArea);
        }
        else if (Count2 > MaxArea / 2)
        {
            return SplitClusters(down, W, H, step, byteArray_2, HueCount + 1, DesiredCount, MaxArea);
        }

        // Reached when neither side is near half of MaxArea and neither exceeds half of it.
        return null;
    }
}
