/*
 * Groups near-identical rectangles and collects observations into tracks. TrackRectangleClustering
 * links rectangles with a union-find whenever a tolerance test passes, then keeps the best-scoring
 * box of each class. TrackArchive hands each new observation to the first TrackGroup whose matcher
 * accepts it, or starts a new group, and can write each group's frames and part-circle drawings to
 * disk. TrackGroup keeps a HistoryFrame and the bitmap for each observation in two parallel lists.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Drawing;
using Gardalor;
using Gardalor.Analysis.ObjectIndexing;
using static Gardalor.Analysis.ObjectIndexing.HumanIndex;
using System.IO;
using Gardalor.Analysis;

public static class TrackRectangleClustering
{
    public delegate bool EqPredicate<in T>(T obj1, T obj2, double eps);

    /// <summary>
    /// Returns one label per element. Labels run from 0 upward in the order in which each class's
    /// first member appears. The predicate is tried on every ordered pair (j, k), so it need not be
    /// symmetric, and elements linked by any chain of matches share a label. The cost is quadratic
    /// in the count.
    /// </summary>
    public static List<int> Partition<T0>(List<T0> vec, EqPredicate<T0> predicate, double eps)
    {
        int count = vec.Count;
        List<int> parent = new List<int>(count);
        List<int> rank = new List<int>(count);
        for (int i = 0; i < count; i++)
        {
            // -1 marks a root. Otherwise the entry is the parent index. rank holds each root's
            // rank.
            parent.Add(-1);
            rank.Add(0);
        }
        for (int j = 0; j < count; j++)
        {
            int root = j;
            while (parent[root] >= 0)
            {
                root = parent[root];
            }
            for (int k = 0; k < count; k++)
            {
                if (j != k && predicate(vec[j], vec[k], eps))
                {
                    int otherRoot = k;
                    while (parent[otherRoot] >= 0)
                    {
                        otherRoot = parent[otherRoot];
                    }
                    if (otherRoot != root)
                    {
                        int rootRank = rank[root];
                        int otherRank = rank[otherRoot];
                        // Union by rank: the shallower tree is attached under the deeper one. root
                        // always ends as the merged root.
                        if (rootRank > otherRank)
                        {
                            parent[otherRoot] = root;
                        }
                        else
                        {
                            parent[root] = otherRoot;
                            if (rootRank == otherRank)
                            {
                                rank[otherRoot] += 1;
                            }
                            root = otherRoot;
                        }
                        // Path compression: every node on the paths from k and from j is pointed
                        // straight at the merged root, so later root walks stay short.
                        int node = k;
                        int next;
                        while ((next = parent[node]) >= 0)
                        {
                            parent[node] = root;
                            node = next;
                        }
                        node = j;
                        while ((next = parent[node]) >= 0)
                        {
                            parent[node] = root;
                            node = next;
                        }
                    }
                }
            }
        }
        List<int> labels = new List<int>(count);
        for (int l = 0; l < count; l++)
        {
            labels.Add(-1);
        }
        int labelCount = 0;
        for (int m = 0; m < count; m++)
        {
            int root = m;
            while (parent[root] >= 0)
            {
                root = parent[root];
            }
            // After merging, rank is reused to store labels. A non-negative rank means the root
            // has no label yet, and ~labelCount is always negative (~0 = -1, ~1 = -2). Applying ~
            // again recovers the label, so the first root found gets label 0.
            if (rank[root] >= 0)
            {
                rank[root] = ~labelCount++;
            }
            labels[m] = ~rank[root];
        }
        return labels;
    }

    /// <summary>
    /// The tolerance is eps times half the sum of the smaller width and the smaller height, and all
    /// four edges must lie within it. Worked example: eps=0.2, widths 50 and 40, heights 100 and 80
    /// give 0.2*(40+80)*0.5 = 12, so left edges at 0 and 10 pass.
    /// </summary>
    public static bool AreSimilar(System.Drawing.Rectangle r1, System.Drawing.Rectangle r2, double eps)
    {
        double tolerance = eps * (Math.Min(r1.Width, r2.Width) + Math.Min(r1.Height, r2.Height)) * 0.5;
        return Math.Abs(r1.X - r2.X) <= tolerance && Math.Abs(r1.Y - r2.Y) <= tolerance && Math.Abs(r1.X + r1.Width - r2.X - r2.Width) <= tolerance && Math.Abs(r1.Y + r1.Height - r2.Y - r2.Height) <= tolerance;
    }

    /// <summary>
    /// Rewrites both lists in place so that each class of similar rectangles is kept only once, by
    /// its highest score, and only when that score exceeds 0.5. doubles must run parallel to rects
    /// and be at least as long. Labels are always below count, so lists of size count hold every
    /// class.
    /// </summary>
    public static void SuppressOverlaps(List<System.Drawing.Rectangle> rects, List<double> doubles, double eps)
    {
        if (rects.Count == 0)
        {
            return;
        }
        List<int> labels = Partition(rects, AreSimilar, eps);
        int count = labels.Count;
        List<System.Drawing.Rectangle> bestRects = new List<System.Drawing.Rectangle>(count);
        List<double> bestScores = new List<double>(count);
        for (int i = 0; i < count; i++)
        {
            bestRects.Add(System.Drawing.Rectangle.Empty);
            bestScores.Add(0.0);
        }
        for (int j = 0; j < count; j++)
        {
            // The comparison is strict, so on equal scores the earlier rectangle stays. A class
            // whose scores are all 0 or less keeps score 0 and is dropped below.
            if (doubles[j] > bestScores[labels[j]])
            {
                bestScores[labels[j]] = doubles[j];
                bestRects[labels[j]] = new System.Drawing.Rectangle(rects[j].Left, rects[j].Top, rects[j].Width, rects[j].Height);
            }
        }
        rects.Clear();
        doubles.Clear();
        for (int k = 0; k < bestScores.Count; k++)
        {
            // Skips classes with no positive score. Later classes are still kept if they score
            // above 0.5.
            if (bestScores[k] > 0.0)
            {
                if (bestScores[k] > 0.5)
                {
                    rects.Add(bestRects[k]);
                    doubles.Add(bestScores[k]);
                }

            }
            else { continue; }

        }

    }
}

public class TrackArchive
{
    public List<TrackGroup> Groups;

    public TrackArchive()
    {
        Groups = new List<TrackGroup>();
    }

    /// <summary>
    /// Builds a new MacroscopIndex that carries prp's IsPrimary flag and the result of
    /// Pattern.Clone(). prp must be a MacroscopIndex, or the cast throws InvalidCastException. The
    /// observation joins the first group that matches, and a group with no entries always matches.
    /// The return value is the group's index in Groups.
    /// </summary>
    public int RegisterObject(Rect r1, DateTime dt1, AbstractIndex prp, Bitmap bmp)
    {
        AbstractIndex prp1 = new MacroscopIndex() { IsPrimary = ((MacroscopIndex)prp).IsPrimary };
        ((MacroscopIndex)prp1).Pattern = (ObjectIndex)((MacroscopIndex)prp).Pattern.Clone();
        int R = -1;
        for (int i = 0; i < Groups.Count; i++)
        {
            if (Groups[i].Matches(r1, dt1, prp1, true))
            {
                R = i; break;
            }

        }
        if (R == -1)
        {
            TrackGroup ts1 = new TrackGroup();
            ts1.AddEntry(r1, dt1, prp1, bmp);
            Groups.Add(ts1);
            return Groups.Count - 1;
        }
        else
        {
            Groups[R].AddEntry(r1, dt1, prp1, bmp);
        }
        return R;
    }

    /// <summary>
    /// Removes groups from the front until at most 10 remain; for example, 13 groups lose their
    /// first 3. Indices returned earlier by RegisterObject shift down accordingly.
    /// </summary>
    public void TrimOldest()
    {
        int count = Groups.Count;
        for (int i = 0; i < count - 10; i++)
        {
            Groups.RemoveAt(0);
        }
    }

    /// <summary>
    /// Writes into a subfolder named by out_ratio padded to four digits, for example 2 becomes
    /// "0002". Entry j of group i is saved as "iii_jjj.bmp", with a 100x200 torso-and-legs circle
    /// drawing as "iii_jjjc.bmp". Each group also gets "iiica.bmp", drawn from the index returned
    /// by TrackLatestFrame.
    /// </summary>
    public void SaveGroups(ImageData image, string f_ld, int out_ratio)
    {
        Pen[] pcolors = ColorConversion.GetPalettePens();
        string fld_location = Path.Combine(f_ld, out_ratio.ToString("0000"));
        Directory.CreateDirectory(fld_location);
        for (int i = 0; i < Groups.Count; i++)
        {
            TrackGroup t_str = Groups[i];
            // Images is indexed by the holder count, which relies on AddEntry keeping both lists
            // the same length.
            for (int j = 0; j < t_str.holder.Count; j++)
            {
                string file_nm = Path.Combine(fld_location, 
                    i.ToString("000") + "_" + j.ToString("000") + ".bmp");
                t_str.Images[j].Save(file_nm);
                Bitmap bmp2 = new Bitmap(100,200);
                MotionIndexerBase.DrawPartCircles(bmp2, 100, 200,
                    ((MacroscopIndex)t_str.holder[j].Index).Pattern.Parts,
                    HumanParts.Torso, 1, "", pcolors);
                MotionIndexerBase.DrawPartCircles(bmp2, 100, 200,
                  ((MacroscopIndex)t_str.holder[j].Index).Pattern.Parts,
                  HumanParts.Legs, 1, "", pcolors);
                string file_nm2 = Path.Combine(fld_location, i.ToString("000") + "_" + j.ToString("000") + "c.bmp");
                bmp2.Save(file_nm2);
                bmp2.Dispose();
            }
            AbstractIndex prp = MotionFeatureExtractor2.TrackLatestFrame(t_str);
            Bitmap bmp = new Bitmap(100, 200);
            MotionIndexerBase.DrawPartCircles(bmp, 100, 200,
                   ((MacroscopIndex)prp).Pattern.Parts,
                   HumanParts.Torso, 1, "", pcolors);
            MotionIndexerBase.DrawPartCircles(bmp, 100, 200,
                    ((MacroscopIndex)prp).Pattern.Parts,
                    HumanParts.Legs, 1, "", pcolors);
            string file_nmx = Path.Combine(fld_location, i.ToString("000") + "ca.bmp");
            bmp.Save(file_nmx);
            bmp.Dispose();
        }          
    }
}

public class TrackGroup
{
    public readonly List<HistoryFrame> holder;
    public readonly List<Bitmap> Images;
    private readonly IObjectMatcher prop_eq = new SimilarityComparer();
    public TrackGroup()
    {
        holder = new List<HistoryFrame>();
        Images = new List<Bitmap>();

    }
    /// <summary>
    /// Appends to both lists together, so index j in holder and in Images refers to the same
    /// observation.
    /// </summary>
    public void AddEntry(Rect r1, DateTime dt1, AbstractIndex prp1, Bitmap bmp)
    {
        holder.Add(colors_list_rect_time(r1, dt1, prp1));
        Images.Add(bmp);
    }
    /// <summary>
    /// An empty group accepts any observation. Otherwise the candidate frame is compared against
    /// the group's whole history by the matcher, and the ratio it outputs is discarded. usebmp is
    /// passed on unchanged.
    /// </summary>
    public bool Matches(Rect r1, DateTime dt1, AbstractIndex prp1, bool usebmp)
    {
        if (holder.Count == 0) return true;
        HistoryFrame rtp1 = colors_list_rect_time(r1, dt1, prp1);
        double b_ratio = 0;
        return prop_eq.Match(rtp1, holder, usebmp, out b_ratio);
    }
    /// <summary>
    /// Converts the double-based Rect to a float RectangleF, which can lose precision on large
    /// coordinates.
    /// </summary>
    HistoryFrame colors_list_rect_time(Rect r1, DateTime dt1, AbstractIndex prp1)
    {
        return new HistoryFrame(new System.Drawing.RectangleF((float)r1.Left, (float)r1.Top, (float)r1.Width, (float)r1.Height), dt1, prp1);
    }
}
