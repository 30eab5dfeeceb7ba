/*
 * Groups detections of candidate people into tracks across frames and writes them out for
 * inspection. TrackRegistry.AddDetection copies each detection's candidate holder and offers it to
 * the existing tracks in order. It appends the detection to the first track whose matcher accepts
 * it under strict matching, or else to a new track. Each Track keeps observations and snapshots as
 * parallel lists, and SaveTracks writes both, plus part-ellipse drawings per observation and per
 * merged track, into one folder per frame.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Drawing;
using System.IO;
using Gardalor.Analysis.ObjectIndexing.HumanIndex;

public class Track {
    /// <summary>
    /// Observations and Snapshots stay index-aligned: AddObservation appends to both, and
    /// SaveTracks reads snapshot j for observation j.
    /// </summary>
    public readonly List<Frame> Observations = new List<Frame>();
    public readonly List<Bitmap> Snapshots = new List<Bitmap>();
    private readonly IObservationMatcher _matcher = new ObservationMatcher();

    public void AddObservation(Rect r, DateTime t0, Cluster cluster, Bitmap snapshot) {
        Observations.Add(CreateFrame(r, t0, cluster));
        Snapshots.Add(snapshot);
    }
    public bool TryMatch(Rect rect, DateTime time, Cluster cluster, bool strict) {
        // An empty track accepts any detection; the matcher's score is discarded.
        if (Observations.Count == 0)
            return true;
        Frame frame = CreateFrame(rect, time, cluster);
        double score;
        return _matcher.Matches(frame, 
                Observations, strict, out score);
    }
    private Frame CreateFrame(Rect rect, DateTime t0, Cluster cluster) {
        return new Frame(new RectangleF((float)rect.Left, (float)rect.Top, (float)rect.Width, (float)rect.Height), t0, cluster);
    }
}

public class TrackRegistry {
    public List<Track> Tracks;
    public TrackRegistry() {
        Tracks = 
            new List<Track>();
    }

    public int AddDetection(Rect r, DateTime t0, Cluster cluster,
                                Bitmap snapshot) {
        // The cluster must be a CandidateHolder; the stored holder keeps its candidate but gets a
        // clone of its Index rather than the same index object.
        var holder = new CandidateHolder { Candidate = ((CandidateHolder)cluster).Candidate, Index = (ObjectIndex)((CandidateHolder)cluster).Index.Clone() };
        int j = -1;
        // Tracks are tried in list order, and the first one that matches strictly takes the
        // detection.
        for (int i = 0; i < Tracks.Count; i++) {
            if (Tracks[i].TryMatch(r, t0, holder, true)) {
                j = i;
                break;
            }
        }
        if (j == -1) {
            var track = new Track();
            track.AddObservation(r, t0, holder, snapshot);
            Tracks.Add(track);
            // The returned value is the track's current position in Tracks, which shifts when
            // TrimTracks removes older tracks.
            return Tracks.Count - 1;
        }
        Tracks[j].AddObservation(r, t0, holder, snapshot);
        return j;
    }
    public void TrimTracks() {
        // Keeps only the last ten tracks by removing from the front: with 14 tracks the loop
        // removes the 4 oldest, and ten or fewer leaves the list unchanged.
        int count = Tracks.Count;
        for (int i = 0; i < count - 10; i++) {
            Tracks.RemoveAt(0);
        }
    }
    public void SaveTracks(Gardalor.ImageData imageData, string outDir, int frameId) {
        var pens = ColorConverter.GetPens();

        // Output goes to a subfolder named by the frame id padded to four digits; for example, 7
        // becomes 0007.
        string d = Path.Combine(outDir, frameId.ToString("0000"));
        Directory.CreateDirectory(d);
        for (int i = 0; i < Tracks.Count; i++) {
            var w = Tracks[i];
            for (int j = 0; j < w.Observations.Count; j++) {
                // Files are named by track and observation index padded to three digits; the c
                // suffix holds the torso and legs ellipses of that observation's index samples.
                var fn = Path.Combine(d, i.ToString("000") + "_" + j.ToString("000") + ".bmp");
                w.Snapshots[j].Save(fn);
                Bitmap image5 = new Bitmap(100, 200);
                MotionIndexer.DrawPartEllipses(image5, 100, 200,
                    ((CandidateHolder)w.Observations[j].Source).Index.Samples, HumanParts.Torso, 1, "", pens);
                MotionIndexer.DrawPartEllipses(image5, 100, 200,
                    ((CandidateHolder)w.Observations[j].Source).Index.Samples, HumanParts.Legs, 1, "", pens);
                var fnc = Path.Combine(d, i.ToString("000") + "_" + j.ToString("000") + "c.bmp");
                image5.Save(fnc);
                image5.Dispose();
            }
            // The merged holder from HolderFactory gives one ellipse drawing per track, saved with
            // the ca suffix.
            var merged = HolderFactory.Merge(w);
            Bitmap image4 = new Bitmap(100, 200);
            MotionIndexer.DrawPartEllipses(image4, 100, 200, ((CandidateHolder)merged).Index.Samples, HumanParts.Torso, 1, "", pens);
            MotionIndexer.DrawPartEllipses(image4, 100, 200, ((CandidateHolder)merged).Index.Samples, HumanParts.Legs, 1, "", pens);
            var fn2 = Path.Combine(d, i.ToString("000") + "ca.bmp");
            image4.Save(fn2);
            image4.Dispose();
        }
    }
}
