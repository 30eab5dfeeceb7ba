/*
 * Groups of image pixels (color clusters) are compared, colored, merged and split here, next to a
 * thread-safe counter, a timer-driven log of that counter, and string serializers for ints,
 * doubles and index objects. SpectralSplit is the main path. It keeps the active clusters and gets
 * neighbour hop counts from ComputeAdjacency. It then weighs each cluster pair by
 * ComputeColorDistance and adjacency, builds a graph Laplacian, orders the clusters by one
 * decomposition vector, and sweeps for the cut with the lowest normalized score, possibly
 * recursing on the larger side. MergeClusters feeds pixels and channel sums through AbsorbCluster
 * and then picks a color with ComputeClustersColor, while ComputePixelColor makes the same kind of
 * choice pixel by pixel from a raw BGR buffer. TreeSizeLogger inherits CountedBase and appends the
 * counter value to a text file once a minute.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Runtime.InteropServices;
using System.Xml.Serialization;
using System.Globalization;
using System.Linq;
using Analysis.Bricks;
using Macroscop;
using MediaProcessing;
using Gardalor.Analysis;
using Gardalor.Analysis.Gisap;
using Gardalor.Analysis.FormatReaders;
using Gardalor.Analysis.EfficientSuperMarkup;
using Gardalor.Analysis.Crystagon;
using Gardalor.Analysis.Atoms;
using Gardalor.Analysis.RadialFuncs;
using Gardalor.Analysis.CAL;
using Gardalor.Analysis.Equations;
using Gardalor.Analysis.QuadTree;
using Gardalor.Analysis.Aggr;
using Gardalor.Analysis.CGFractal;
using Gardalor.Analysis.Description;
using Gardalor.Analysis.DetectorsUtils.ExtendedLineUtils;
using Gardalor.Analysis.TsmMarkup;
using Gardalor.Analysis.Logic;
using Gardalor.Analysis.Description.Labuda;
using Gardalor.Analysis.Identifying;
using Gardalor.Analysis.Identifying.IdentificationMarkup;
using Gardalor.Analysis.Context;
using Gardalor.Analysis.CmcStyle.StrucMarkup;
using Gardalor.Analysis.CmcStyle.StrucMarkup.Generation;
using Gardalor.Analysis.CmcStyle.CmcMarkup;
using Gardalor.Analysis.CmcStyle.IrticSep;
using Gardalor.Analysis.Serialization;
using Gardalor.Analysis.Serialization.Optimized;
using Gardalor.Analysis.Serialization.Streams;
using Gardalor.Analysis.Serialization.Streams.Forward;
using Gardalor.Analysis.Serialization.Streams.Reversed;
using Gardalor.Analysis.Serialization.Context;
using Gardalor.Analysis.Serialization.Reference;
using Gardalor.Analysis.Serialization.SerializationStatistics;
using Gardalor.Analysis.Serialization.Streams.OffsetsFromOwner;
using Gardalor.Analysis.CmcSerialization;
using Gardalor.Analysis.VideoContext;
using Gardalor.Analysis.DisplayableMarkup;
using Gardalor.Analysis.DisplayableMarkup.Diff;
using Gardalor.Analysis.SearchStructures.KdSearch;
using Gardalor.Analysis.SearchStructures.RTree;
using Gardalor.Analysis.SearchStructures.StreamVectorQuantizer;
using Gardalor.Analysis.SearchStructures.RangeSearch;
using Gardalor.Analysis.SearchStructures.SearchInterfaces;
using Gardalor.Analysis.AugmentedLevelsTraverser;
using System.Linq.Expressions;

public partial class ColorClusterAnalyzer {
    /// <summary>
    /// Compared against integer hop counts in SpectralSplit, so with 1.1 only values 0 or 1 pass,
    /// and any cluster pair further apart gets zero weight.
    /// </summary>
    public const double DistanceCutoff = 1.1;

    /// <summary>
    /// Spatial scale in SpectralSplit: the adjacency term is exp(-hops²/(4·4)), so one hop gives
    /// exp(-1/16), about 0.94.
    /// </summary>
    public const double ScaleFactor = 4.0;

    /// <summary>
    /// Divisor of the color distance in SpectralSplit's weight exp(-distance/1.0); a distance of 1
    /// gives a weight of exp(-1), about 0.37.
    /// </summary>
    public const double UnitValue = 1.0;

    /// <summary>
    /// Fills an N×N matrix of cluster-to-cluster values with 0 on the diagonal, 1 where two
    /// clusters have pixels touching in the 8-neighbourhood, and a large value for pairs that don't
    /// touch before the final loop. Pixel coordinates must lie within _W by _H, and a pixel listed
    /// in two clusters keeps the label of the later cluster.
    /// </summary>
    private static void ComputeAdjacency(List<ColorCluster> 
    	_cc, int _W, int _H, int _R, byte[] _pixels, out int[,] 
    	_adjacency) {
        // The label map holds the cluster index plus one, so 0 marks pixels in no cluster; e.g. a
        // pixel of _cc[2] gets label 3.
        int[,] _labels = new int[_W, _H];
        for (int ix1 = 0; ix1 < _cc.Count; ix1++) {
            for (int ix2 = 0; ix2 < _cc[ix1].clpix.Count; ix2++) {
                _labels[_cc[ix1].clpix[ix2].X, 
                	_cc[ix1].clpix[ix2].Y] = ix1 + 
                	1;
            }
        }
        int N = _cc.Count;
        _adjacency = new int[N, N];
        for (int ix1 = 0; ix1 < N; ix1++) {
            for (int ix2 = 0; ix2 < N; ix2++) {
                if (ix1 != ix2) {
                    // Large sentinel for pairs that are not yet connected; two of them added give
                    // 2147483646, which still fits in an int, so the sum in the later loop cannot
                    // overflow.
                    _adjacency[ix1, ix2] = 1073741823;
                }
                else {
                    _adjacency[ix1, ix2] = 0;
                }
            }
        }

        // Scans every labeled pixel and its eight neighbours; the (0,0) offset is dropped by the
        // label-inequality test, and the bounds test keeps border pixels from indexing outside the
        // map.
        for (int ix1 = 0; ix1 < _W; ix1++) {
            for (int ix2 = 0; ix2 < _H; ix2++) {
                if (_labels[ix1, ix2] > 0) {
                    for (int ix3 = -1; ix3 <= 1; ix3++) {
                        for (int ix4 = -1; ix4 <= 1; ix4++) {
                            int x = ix1 + ix3;
                            int y = ix2 + ix4;
                            if (x >= 0 && x < _W && y >= 0 && y < _H && 
                            	_labels[x, y] > 0 && _labels[x, y] != 
                            	_labels[ix1, ix2]) {
                                // Only the entry from the current pixel's cluster to the
                                // neighbour's cluster is set here; the reverse entry is set when
                                // the scan reaches the neighbour pixel, so this matrix stays
                                // symmetric.
                                _adjacency[_labels[ix1, ix2] - 1, _labels[x, 
                                	y] - 1] = 1;
                            }
                        }
                    }
                }
            }
        }

        for (int k = 0; k < N; k++) {
            for (int i = 0; i < N; i++) {
                for (int j = 0; j < N; j++) {
                    _adjacency[i, j] = Math.Min(_adjacency[j, i], 
                    	_adjacency[i, k] + _adjacency[k, j]);
                }
            }
        }
    }

    /// <summary>
    /// Picks the dominant color category among a cluster's pixels and returns the mean RGB, with
    /// full alpha, of only the pixels carrying that category. _W is used as the byte stride of one
    /// row, and each pixel takes three bytes stored blue, green, red; e.g. with _W = 300 the pixel
    /// (X=4, Y=2) starts at byte 612.
    /// </summary>
    public static System.Drawing.Color ComputePixelColor(
    	ColorCluster 
    	_cc, byte[] _pixels, int _W) {
        int _positHue = 0;
        int _onlyYellow = 0;
        int _onlyCyan = _positHue;
        int _onlyBlue = _positHue;
        int _onlyMagent = _positHue;
        int _onlyRed = _positHue;
        int _onlyGreen = _positHue;
        int _onlyWhite = _positHue;
        int _N = _cc.clpix.Count;
        // Flags are cached per pixel so the averaging pass reuses them instead of calling
        // GetColorFlags a second time.
        ColorFlags[] _chroma = new 
        	ColorFlags[_N];
        // A pixel can carry several flags, so it may be counted in more than one category.
        for (int ix1 = 0; ix1 < _N; ix1++) {
            int pix_indx = _W * _cc.clpix[ix1].Y + 
            	_cc.clpix[ix1].X * 3;
            byte b = _pixels[pix_indx];
            byte g = _pixels[pix_indx + 1];
            byte r = _pixels[pix_indx + 2];
            ColorFlags chr = 
            	ColorConverter.GetColorFlags(r, 
            		g, 
            		b);
            _chroma[ix1] = chr;
            if (chr.IsRed) {
                _onlyRed++;
            }

            if (chr.IsYellow) {
                _onlyYellow++;
            }

            if (chr.IsCyan) {
                _onlyCyan++;
            }

            if (chr.IsMagenta) {
                _onlyMagent++;
            }

            if (chr.IsBlue) {
                _onlyBlue++;
            }

            if (chr.IsGreen) {
                _onlyGreen++;
            }

            if (chr.IsWhite) {
                _onlyWhite++;
            }
        }

        bool onlyRed = false;
        bool onlyGreen = onlyRed;
        bool onlyBlue = onlyRed;
        bool onlyCyan = onlyRed;
        bool onlyMagent = onlyRed;
        bool onlyYellow = onlyRed;
        bool onlyWhite = onlyRed;
        // Ties go to the category tested first, in the order red, yellow, cyan, magenta, blue,
        // green, white; e.g. 5 red and 5 yellow pixels yield red. White is the fallback when none
        // of the earlier tests holds.
        if (_onlyRed >= _onlyYellow && _onlyRed >= _onlyCyan && 
        	_onlyRed >= 
        	_onlyMagent && _onlyRed >= _onlyBlue && _onlyRed >= _onlyGreen && 
        		_onlyRed >= _onlyWhite) {
            onlyRed = true;
        }
        else if (_onlyYellow >= _onlyRed && _onlyYellow >= _onlyCyan && 
        	_onlyYellow >= _onlyMagent && _onlyYellow >= _onlyBlue && 
        		_onlyYellow 
        		>= _onlyGreen && _onlyYellow >= _onlyWhite) {
            onlyYellow = true;
        }
        else if (_onlyCyan >= _onlyRed && _onlyCyan >= _onlyYellow && 
        	_onlyCyan 
        	>= _onlyMagent && _onlyCyan >= _onlyBlue && _onlyCyan >= _onlyGreen && 
        		_onlyCyan >= _onlyWhite) {
            onlyCyan = true;
        }
        else if (_onlyMagent >= _onlyRed && _onlyMagent >= _onlyYellow && 
        	_onlyMagent >= _onlyCyan && _onlyMagent >= _onlyBlue && 
        		_onlyMagent 
        		>= _onlyGreen && _onlyMagent >= _onlyWhite) {
            onlyMagent = true;
        }
        else if (_onlyBlue >= _onlyRed && _onlyBlue >= _onlyYellow && 
        	_onlyBlue 
        	>= _onlyCyan && _onlyBlue >= _onlyMagent && _onlyBlue >= _onlyGreen && 
        		_onlyBlue >= _onlyWhite) {
            onlyBlue = true;
        }
        else if (_onlyGreen >= _onlyRed && _onlyGreen >= _onlyYellow && 
        	_onlyGreen >= _onlyCyan && _onlyGreen >= _onlyMagent && 
        		_onlyGreen 
        		>= _onlyBlue && _onlyGreen >= _onlyWhite) {
            onlyGreen = true;
        }
        else {
            onlyWhite = true;
        }

        double r1 = 0.0;
        double g1 = 0.0;
        double b1 = 0.0;
        double n = 0.0;
        for (int ix1 = 0; ix1 < _N; ix1++) {
            int pix_indx = _W * _cc.clpix[ix1].Y + 
            	_cc.clpix[ix1].X * 3;
            byte b = _pixels[pix_indx];
            byte g = _pixels[pix_indx + 1];
            byte r = _pixels[pix_indx + 2];
            ColorFlags chr = _chroma[ix1];
            // Exactly one of the bool flags is true, so this keeps only the pixels whose cached
            // flags include the chosen category.
            if (chr.IsRed & onlyRed || 
            	chr.IsYellow & onlyYellow || 
            	chr.IsCyan & onlyCyan || 
            	chr.IsMagenta & onlyMagent || 
            	chr.IsBlue & onlyBlue || 
            	chr.IsGreen & onlyGreen || 
            	chr.IsWhite & onlyWhite) {
                r1 += r;
                g1 += g;
                b1 += b;
                n++;
            }
        }

        return System.Drawing.Color.FromArgb(255, (byte)Math.Round(r1 / n), 
        	(byte)Math.Round(g1 / n), (byte)Math.Round(b1 / n));
    }

    /// <summary>
    /// Makes the same dominant-category choice as ComputePixelColor, but votes per cluster: each
    /// cluster's Hue flags add its whole pixel count to the matching categories. For example, a
    /// 100-pixel red cluster outweighs three 20-pixel yellow ones (100 against 60).
    /// </summary>
    public static System.Drawing.Color ComputeClustersColor(
    	List<ColorCluster> 
    	ccs) {
        int _positHue = 0;
        int _onlyYellow = 0;
        int _onlyCyan = _positHue;
        int _onlyBlue = _positHue;
        int _onlyMagent = _positHue;
        int _onlyRed = _positHue;
        int _onlyGreen = _positHue;
        int _onlyWhite = _positHue;
        for (int ix1 = 0; ix1 < ccs.Count; ix1++) {
            if (ccs[ix1].Hue.IsRed) {
                _onlyRed += ccs[ix1].clpix.Count;
            }

            if (ccs[ix1].Hue.IsYellow) {
                _onlyYellow += ccs[ix1].clpix.Count;
            }

            if (ccs[ix1].Hue.IsCyan) {
                _onlyCyan += ccs[ix1].clpix.Count;
            }

            if (ccs[ix1].Hue.IsMagenta) {
                _onlyMagent += ccs[ix1].clpix.Count;
            }

            if (ccs[ix1].Hue.IsBlue) {
                _onlyBlue += ccs[ix1].clpix.Count;
            }

            if (ccs[ix1].Hue.IsGreen) {
                _onlyGreen += ccs[ix1].clpix.Count;
            }

            if (ccs[ix1].Hue.IsWhite) {
                _onlyWhite += ccs[ix1].clpix.Count;
            }
        }

        bool onlyYellow = false;
        bool onlyWhite = onlyYellow;
        bool onlyGreen = onlyYellow;
        bool onlyBlue = onlyYellow;
        bool onlyCyan = onlyYellow;
        bool onlyMagent = onlyYellow;
        bool onlyRed = onlyYellow;
        if (_onlyRed >= _onlyYellow && _onlyRed >= _onlyCyan && 
        	_onlyRed >= 
        	_onlyMagent && _onlyRed >= _onlyBlue && _onlyRed >= _onlyGreen && 
        		_onlyRed >= _onlyWhite) {
            onlyRed = true;
        }
        else if (_onlyYellow >= _onlyRed && _onlyYellow >= _onlyCyan && 
        	_onlyYellow >= _onlyMagent && _onlyYellow >= _onlyBlue && 
        		_onlyYellow 
        		>= _onlyGreen && _onlyYellow >= _onlyWhite) {
            onlyYellow = true;
        }
        else if (_onlyCyan >= _onlyRed && _onlyCyan >= _onlyYellow && 
        	_onlyCyan 
        	>= _onlyMagent && _onlyCyan >= _onlyBlue && _onlyCyan >= _onlyGreen && 
        		_onlyCyan >= _onlyWhite) {
            onlyCyan = true;
        }
        else if (_onlyMagent >= _onlyRed && _onlyMagent >= _onlyYellow && 
        	_onlyMagent >= _onlyCyan && _onlyMagent >= _onlyBlue && 
        		_onlyMagent 
        		>= _onlyGreen && _onlyMagent >= _onlyWhite) {
            onlyMagent = true;
        }
        else if (_onlyBlue >= _onlyRed && _onlyBlue >= _onlyYellow && 
        	_onlyBlue 
        	>= _onlyCyan && _onlyBlue >= _onlyMagent && _onlyBlue >= _onlyGreen && 
        		_onlyBlue >= _onlyWhite) {
            onlyBlue = true;
        }
        else if (_onlyGreen >= _onlyRed && _onlyGreen >= _onlyYellow && 
        	_onlyGreen >= _onlyCyan && _onlyGreen >= _onlyMagent && 
        		_onlyGreen 
        		>= _onlyBlue && _onlyGreen >= _onlyWhite) {
            onlyGreen = true;
        }
        else {
            onlyWhite = true;
        }

        double r1 = 0.0;
        double g1 = 0.0;
        double b1 = 0.0;
        double n = 0.0;
        // r1, g1 and b1 of the chosen clusters are summed and divided by their total pixel count,
        // so these fields act as channel totals and the result is a pixel-weighted mean; e.g. r1 =
        // 1000 over 10 pixels and r1 = 3000 over 20 pixels give red round(4000/30) = 133.
        for (int ix1 = 0; ix1 < ccs.Count; ix1++) {
            if (ccs[ix1].Hue.IsRed & onlyRed || 
            	ccs[ix1].Hue.IsYellow & onlyYellow || 
            	ccs[ix1].Hue.IsCyan & onlyCyan || 
            	ccs[ix1].Hue.IsMagenta & onlyMagent || 
            	ccs[ix1].Hue.IsBlue & onlyBlue || 
            	ccs[ix1].Hue.IsGreen & onlyGreen || 
            	ccs[ix1].Hue.IsWhite & onlyWhite) {
                r1 += ccs[ix1].r1;
                g1 += ccs[ix1].g1;
                b1 += ccs[ix1].b1;
                n += ccs[ix1].clpix.Count;
            }
        }

        return System.Drawing.Color.FromArgb(255, (byte)Math.Round(r1 / n), 
        	(byte)Math.Round(g1 / n), (byte)Math.Round(b1 / n));
    }

    /// <summary>
    /// Builds a new active cluster tagged with _objix from all clusters in _cc; the input clusters
    /// are only read, and none is changed or deactivated.
    /// </summary>
    public static ColorCluster MergeClusters(List<ColorCluster> 
    	_cc, int _objix) {
        ColorCluster cc3 = new ColorCluster {objix = _objix, active = true};
        var fcc = _cc;
        foreach (var _c in fcc) {
            AbsorbCluster(cc3, _c);
        }

        // Statistics are recomputed only after every cluster is absorbed, since AbsorbCluster
        // updates only the pixel list and the x, y and color sums.
        ColorClusterAnalyzer2.ComputeClusterStats(cc3);
        // The color comes from the source clusters' Hue flags and sums, not from the merged
        // cluster.
        cc3.Maxclustercolor = ComputeClustersColor(_cc);
        return cc3;
    }

    /// <summary>
    /// Returns a squared distance between two colors given as doubles. The values are rounded to
    /// bytes before conversion to cylindrical coordinates (angle phi in degrees, radius ro, height
    /// z). The formula used depends on whether ColorConverter judges each color achromatic.
    /// </summary>
    public static double ComputeColorDistance(
    	double _sr1,
    	double _sg1,
    	double _sb1,
    	double _sr2,
    	double _sg2,
    	double _sb2) {
        byte r1 = (byte)Math.Round(_sr1);
        byte g1 = (byte)Math.Round(_sg1);
        byte b1 = (byte)Math.Round(_sb1);
        byte r2 = (byte)Math.Round(_sr2);
        byte g2 = (byte)Math.Round(_sg2);
        byte b2 = (byte)Math.Round(_sb2);
        bool ac1 = 
        	ColorConverter.IsAchromatic(r1, g1, 
        		b1);
        bool ac2 = 
        	ColorConverter.IsAchromatic(r2, g2, 
        		b2);
        ColorConverter.ToCylindrical(r1, g1, b1, 
        	out double phi1, out double ro1, out double z1);
        ColorConverter.ToCylindrical(r2, g2, b2, 
        	out double phi2, out double ro2, out double z2);
        // Both colors achromatic: only height counts, weighted by 3; e.g. z1 = 0.5 and z2 = 0.3
        // give 0.04 × 3 = 0.12.
        if (ac1 && ac2) {
            return Math.Pow(z1 - z2, 2) * 3;
        }
        else if (!ac1 && !ac2) {
            // Both colors chromatic: squared Euclidean distance between points whose radius is
            // scaled by their height z, with phi converted from degrees to radians for Sin and
            // Cos.
            var chromaDist = Math.Pow(z1 - z2, 2) + 
            	Math.Pow(z1 * ro1 * 
            		Math.Sin(phi1 * Math.PI / 180) - ro2 * z2 * 
            		Math.Sin(phi2 * 
            			Math.PI / 180), 2) + Math.Pow(z1 * ro1 * 
            			Math.Cos(phi1 * 
            				Math.PI / 180) - ro2 * z2 * Math.Cos(phi2 * 
            					Math.PI / 180), 
            				2);
            return chromaDist;
        }
        else {
            // One color achromatic and one not: the hue angle is ignored and the radius difference
            // is weighted by 2.
            return Math.Pow(z1 - z2, 2) + 2 * Math.Pow(ro1 - ro2, 2);
        }
    }

    /// <summary>
    /// Splits the active clusters into two groups by a spectral cut and returns one group whose
    /// pixel count lies near half of _N, or null. _N is the reference pixel total and passes
    /// unchanged through recursion, so the 0.5 target stays relative to the first call. _deepcount
    /// counts the recursion depth, which is limited by _maxdeep.
    /// </summary>
    public static List<ColorCluster> SpectralSplit(
    	List<ColorCluster> _bcc, int _W, int _H, int _R, byte[] _pixels, int 
    	_deepcount, 
    		int _maxdeep, int _N) {
        ColorClusterAnalyzer.EigenContext eigenContext =
        	new ColorClusterAnalyzer.EigenContext();
        // Inactive clusters are dropped first, so every index below refers to this filtered list
        // and not to the caller's list.
        _bcc = _bcc.Where(gy => gy.active).ToList();
        int N = _bcc.Count;
        ComputeAdjacency(_bcc, _W, _H, _R, _pixels, out int[,] 
        	_adjacency);
        double[,] _W1 = new double[N, N];
        for (int ii = 0; ii < N; ii++) {
            ColorCluster cc1 = _bcc[ii];
            for (int ij = ii + 1; ij < N; ij++) {
                ColorCluster cc2 = _bcc[ij];
                ColorConverter.ToCylindrical(
                	(byte)Math.Round(cc1.sr), 
                		(byte)Math.Round(cc1.sg), 
                		(byte)Math.Round(cc1.sb), 
                		out var theta, out var _, out var 
                		lumaCoord1);
                ColorConverter.ToCylindrical(
                	(byte)Math.Round(cc2.sr), 
                		(byte)Math.Round(cc2.sg), 
                		(byte)Math.Round(cc2.sb), 
                		out var theta2, out var _, out var 
                		lumaCoord2);
                double chromaDist = ComputeColorDistance(cc1.sr, cc1.sg, 
                	cc1.sb, cc2.sr, cc2.sg, cc2.sb);
                double spatialDist = Math.Pow(_adjacency[ii, ij], 2);
                // Pair weight is color similarity times spatial similarity; e.g. a color distance
                // of 0.5 and one hop give exp(-0.5) × exp(-1/16) ≈ 0.607 × 0.939 ≈ 0.570, while
                // pairs past DistanceCutoff get 0.
                double _Wi = Math.Exp(-chromaDist / 
                	UnitValue) * 
                	(_adjacency[ii, 
                		ij] < DistanceCutoff ? Math.Exp(
                			-spatialDist / 
                			(ScaleFactor * ScaleFactor)) : 0.0);
                // Only pairs with ij > ii are computed and then mirrored, so _W1 is symmetric with
                // a zero diagonal.
                _W1[ij, ii] = _Wi;
                _W1[ii, ij] = _Wi;
            }
        }

        // d holds each cluster's degree, the sum of its row of weights.
        double[] d = new double[N];
        for (int ii = 0; ii < N; ii++) {
            for (int ij = 0; ij < N; ij++) {
                d[ii] += _W1[ii, ij];
            }
        }

        // L = D − W, the graph Laplacian; because _W1 has a zero diagonal, the diagonal of L
        // equals d.
        double[,] L = new double[N, N];
        for (int ii = 0; ii < N; ii++) {
            for (int ij = 0; ij < N; ij++) {
                if (ii != ij) {
                    L[ii, ij] = -_W1[ii, ij];
                }
                else {
                    L[ii, ij] = d[ii] - _W1[ii, ij];
                }
            }
        }

        // The first output goes into eigenContext so that its column 0 can serve as the sort key;
        // the columns of the second output are read as vectors below.
        EigenSolver.Decompose(L, out 
        	eigenContext.EigenVectors, out double[,] 
        	EigenVectors);
        int[] lambdaIndices = new int[N];
        for (int ii = 0; ii < N; ii++) {
            lambdaIndices[ii] = ii;
        }

        // Cluster indices are ordered ascending by that key.
        int[] sortedIndLambda = lambdaIndices.OrderBy(
        	eigenContext.SortKey).ToArray();
        int ji = 0;
        // Skips indices whose key is below 1e-05 in magnitude, so the first non-negligible key
        // picks the vector column; if every key is negligible, no split is made and null is
        // returned.
        while (ji < N && Math.Abs(eigenContext.EigenVectors[
        	sortedIndLambda[ji], 
        		0]) < 1e-05) {
            ji++;
        }

        if (ji == N) {
            return null;
        }

        double[] vecEigen = new double[N];
        for (int ii = 0; ii < N; ii++) {
            vecEigen[ii] = EigenVectors[ii, sortedIndLambda[ji]];
        }

        List<Tuple<double, int>> _tvEigenWithInd = new 
        	List<Tuple<double, int>>();
        for (int ii = 0; ii < N; ii++) {
            _tvEigenWithInd.Add(new Tuple<double, int>(vecEigen[ii], ii));
        }

        // Clusters are ordered by their vector value, and every candidate cut splits this order
        // into a prefix and the rest.
        _tvEigenWithInd = _tvEigenWithInd.OrderBy(gz => 
        	gz.Item1).ToList();
        double _capacity = _bcc.Sum<ColorCluster>(hd => hd.clpix.Count);
        double capacity1 = _bcc[_tvEigenWithInd[0].Item2].clpix.Count;
        double capacity2 = _capacity - capacity1;
        // With the first cluster alone on one side, all of its edges cross the cut, so its degree
        // is the starting cut weight.
        double cutWeight = d[_tvEigenWithInd[0].Item2];
        double denum2 = cutWeight;
        // denum1 starts as the total edge weight, the sum over the upper triangle.
        double denum1 = 0.0;
        for (int ii = 0; ii < N; ii++) {
            for (int ij = ii + 1; ij < N; ij++) {
                denum1 += _W1[ii, ij];
            }
        }

        // Starting cut: the first cluster alone. cutWeight tracks the weight crossing the cut,
        // denum1/denum2 track the association of each side.
        double bestNormCut = cutWeight / denum2 + cutWeight / denum1;
        int indChoosen = 0;
        // Moves sorted cluster ii from the rest into the prefix and updates the sums in O(N)
        // instead of recomputing them. The last cluster is never moved, so both sides stay
        // non-empty.
        for (int ii = 1; ii < N - 1; ii++) {
            capacity1 += _bcc[_tvEigenWithInd[ii].Item2].clpix.Count;
            capacity2 -= _bcc[_tvEigenWithInd[ii].Item2].clpix.Count;
            double sum1 = 0.0;
            double sum2 = 0.0;
            // sum1 collects the weights from cluster ii to clusters still in the rest, and sum2
            // the weights to clusters already in the prefix.
            for (int ij = ii + 1; ij < N; ij++) {
                sum1 += _W1[_tvEigenWithInd[ii].Item2, 
                	_tvEigenWithInd[ij].Item2];
            }

            for (int ij = 0; ij < ii; ij++) {
                sum2 += _W1[_tvEigenWithInd[ii].Item2, 
                	_tvEigenWithInd[ij].Item2];
            }

            // Edges to the rest now cross the cut and edges to the prefix no longer do; e.g. sum1
            // = 0.8 and sum2 = 0.3 raise cutWeight by 0.5.
            cutWeight += sum1 - sum2;
            denum2 += sum1;
            denum1 -= sum2;
            double amncut = cutWeight / denum2 + cutWeight / denum1;
            // Strict less-than keeps the earliest cut when scores tie.
            if (amncut < bestNormCut) {
                bestNormCut = amncut;
                indChoosen = ii;
            }
        }

        // comp1 is the prefix up to and including indChoosen, and comp2 is the rest; their pixel
        // counts are summed for the balance test.
        List<ColorCluster> comp1 = new List<ColorCluster>();
        List<ColorCluster> comp2 = new List<ColorCluster>();
        double capctComp1 = 0.0;
        double capctComp2 = 0.0;
        for (int ii = 0; ii <= indChoosen; ii++) {
            comp1.Add(_bcc[_tvEigenWithInd[ii].Item2]);
            capctComp1 += _bcc[_tvEigenWithInd[ii].Item2].clpix.Count;
        }

        for (int ii = indChoosen + 1; ii < N; ii++) {
            comp2.Add(_bcc[_tvEigenWithInd[ii].Item2]);
            capctComp2 += _bcc[_tvEigenWithInd[ii].Item2].clpix.Count;
        }

        // A side is accepted when its share of _N lies strictly between 0.3 and 0.7, and comp1 is
        // tested first; e.g. _N = 1000 and capctComp1 = 400 give |0.5 − 0.4| = 0.1 < 0.2, so comp1
        // is returned.
        if (Math.Abs(0.5 - capctComp1 / _N) < 0.2) {
            return comp1;
        }
        else if (Math.Abs(0.5 - capctComp2 / _N) < 0.2) {
            return comp2;
        }
        else if (_deepcount < _maxdeep && capctComp1 > _N / 2) {
            // When neither side is balanced and depth allows, the side holding more than half of
            // _N pixels is split again; _N / 2 is integer division, so for _N = 1001 the threshold
            // is 500.
            return SpectralSplit(comp1, _W, _H, _R, _pixels, 
            	_deepcount + 1, _maxdeep, _N);
        }
        else if (_deepcount < _maxdeep && capctComp2 > _N / 2) {
            return SpectralSplit(comp2, _W, _H, _R, _pixels, 
            	_deepcount + 1, _maxdeep, _N);
        }
        else {
            // Reached when both sides are unbalanced and either the depth is used up or neither
            // side exceeds half of _N.
            return null;
        }
    }

    /// <summary>
    /// Appends _cc2's pixels to _cc as new PixelPoint copies and adds _cc2's x, y and color sums
    /// into _cc's; _cc2 is only read. Other fields of _cc, such as its statistics, are not updated,
    /// so callers must recompute them after absorbing, as MergeClusters does.
    /// </summary>
    public static void AbsorbCluster(
    	Gardalor.Analysis.ColorCluster 
    	_cc, 
    	Gardalor.
    	Analysis.ColorCluster _cc2) {
        for (int ii = 0; ii < _cc2.clpix.Count; ii++) {
            _cc.clpix.Add(new PixelPoint(_cc2.clpix[ii].X, 
            	_cc2.clpix[ii].Y));
        }

        _cc.x1 += _cc2.x1;
        _cc.y1 += _cc2.y1;
        _cc.r1 += _cc2.r1;
        _cc.g1 += _cc2.g1;
        _cc.b1 += _cc2.b1;
    }

    /// <summary>
    /// Holds the first decomposition output so that SortKey can be passed to OrderBy as a method
    /// group; SortKey returns the column-0 entry of row gm.
    /// </summary>
    private sealed class EigenContext {
        public double[,] EigenVectors;

        internal double SortKey(int gm) {
            return this.EigenVectors[gm, 0];
        }
    }
}

/// <summary>
/// Integer counter seeded by the constructor; NextValue increments it atomically and returns the
/// new value, e.g. seed 0 and then two calls give 1 and 2. GetCurrentValue is a plain read of the
/// field with no Interlocked call.
/// </summary>
public class CountedBase {
    public const int DefaultValue = 0;
    
    private int _value;

    public int NextValue() {
        return Interlocked.Increment(ref _value);
    }

    public int GetCurrentValue() {
        return _value;
    }

    public CountedBase(int _dFallCode = 0) {
        _value = _dFallCode;
    }
}

/// <summary>
/// Logs the inherited counter to a fixed text file. The constructor appends a header line with the
/// current time and then starts a timer that fires immediately and every minute after, appending
/// the time and the counter value on each tick.
/// </summary>
public class TreeSizeLogger : CountedBase {
    private const string LogPath = 
    	"C:\\Temp\\TreeSizeLog.txt";

    private const string NewLogHeader = 
    	"**************NEW LOG**************";
    private static readonly TimeSpan LogInterval = new 
    	TimeSpan(0, 
    		1, 
    		0);

    /// <summary>
    /// Kept in a field so the timer stays referenced, because an unreferenced
    /// System.Threading.Timer can be garbage-collected and stop firing.
    /// </summary>
    private Timer _timer;

    public TreeSizeLogger() : base (0) {
        string currentTimeStr = GetCurrentTimeString();
        string logLine = string.Format("{0}{1} {2}", 
        	NewLogHeader, currentTimeStr, Environment.NewLine);
        AppendToLog(LogPath, logLine);
        _timer = new Timer(OnTimer, 
        	null, 
        		TimeSpan.Zero, LogInterval);
    }

    /// <summary>
    /// Runs on a thread-pool thread; _p is the null state passed when the timer was created.
    /// </summary>
    private void OnTimer(object _p) {
        int treeSize = GetCurrentValue();
        string currentTimeStr = GetCurrentTimeString();
        string logLine = string.Format("{0}. Current structure size: {1}{2}", 
        	currentTimeStr, treeSize, Environment.NewLine);
        AppendToLog(LogPath, logLine);
    }

    private static string GetCurrentTimeString() {
        // Local time written as day.month.year, then two spaces, then 24-hour time.
        return DateTime.Now.ToString("dd.MM.yyyy  HH:mm:ss");
    }

    /// <summary>
    /// Write failures that raise IOException, including a missing directory, are swallowed so that
    /// logging does not throw for them; other exception types still propagate.
    /// </summary>
    private static void AppendToLog(string _path, string msg) {
        try {
            File.AppendAllText(_path, msg);
        } catch (IOException) {
        }
    }
}

/// <summary>
/// Converts ints to decimal text with invariant culture and back with int.Parse, which throws on
/// text that is not an integer within the int range.
/// </summary>
public class IntSerializer : IObjectSerializator<int> {
    public string GetObjectString(int val) {
        return val.ToString(CultureInfo.InvariantCulture);
    }

    public int GetDeserializedObject(string str) {
        return int.Parse(str);
    }
}

/// <summary>
/// Uses invariant culture in both directions, so '.' is the decimal separator and text written
/// under one locale parses under another.
/// </summary>
public class DoubleSerializer : IObjectSerializator<double> {
    public double GetDeserializedObject(string str) {
        return double.Parse(str, CultureInfo.InvariantCulture);
    }

    public string GetObjectString(double val) {
        return val.ToString(CultureInfo.InvariantCulture);
    }
}

/// <summary>
/// Stores an ObjectIndex as Base64 text of its SerializeWithId bytes and rebuilds it with
/// ObjectIndex.CreateFromBytes.
/// </summary>
public class ClassifiedObjectSerializer : 
	IObjectSerializator<ObjectIndex> {
    public string GetObjectString(ObjectIndex 
    	classifiedObject) {
        return 
        	Convert.ToBase64String(classifiedObject.SerializeWithId());
    }

    public ObjectIndex GetDeserializedObject(string str) {
        return 
        	ObjectIndex.CreateFromBytes(Convert.
        		FromBase64String(str));
    }
}

public class IndexEntrySerializer : 
	IObjectSerializator<MacroscopIndex> {
    /// <summary>
    /// A null byte array from SerializeWithId is passed on as a null string instead of being
    /// encoded.
    /// </summary>
    public string GetObjectString(MacroscopIndex mcIndex) {
        byte[] mcIndexBytes = mcIndex.SerializeWithId();
        return mcIndexBytes == null ? null : 
        	Convert.ToBase64String(mcIndexBytes);
    }

    /// <summary>
    /// A null string maps back to null, matching GetObjectString. Otherwise the bytes go to the
    /// instance from IndexSerializer.GetInstance() and the result is cast with 'as', so an object
    /// of another type also yields null.
    /// </summary>
    public MacroscopIndex GetDeserializedObject(string str) {
        if (str == null) {
            return null;
        }
        byte[] mcIndexBytes = Convert.FromBase64String(str);
        return 
        	IndexSerializer.GetInstance().Deserialize(mcIndexBytes) 
        		as MacroscopIndex;
    }
}
