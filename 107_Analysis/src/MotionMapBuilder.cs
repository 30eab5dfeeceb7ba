/*
 * Turns one frame into a labelled motion map of detected humans. ProcessFrame runs every
 * configured classifier on the frame and merges their detections. It encodes a silhouette for each
 * detection, stamps the silhouettes into a per-pixel label map, builds one MotionObject per
 * labelled region, and lets a refiner picked by class adjust each object. The constructor creates
 * and initialises the classifiers and the encoder, and Dispose releases the classifiers. The
 * coordinate buffers are shared between calls, so one builder must not process two frames at once.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using Gardalor;
using Gardalor.Analysis;
using CommonTools;
using Point = System.Drawing.Point;
using Rectangle = System.Drawing.Rectangle;
using Size = System.Drawing.Size;
using Gardalor.Analysis.ObjectIndexing;

public class MotionMapBuilder : IDisposable
{
    /// <summary>
    /// Label map of the latest frame, indexed [y, x]; 0 is background and k is the k-th motion
    /// object. Each frame gets a new array, which is handed to the returned MotionMap.
    /// </summary>
    private short[,] m_map;
    private readonly CascadeSettings m_Settings;
    private readonly System.Collections.Generic.List<IHumanClassifier> m_Bricks;
    /// <summary>
    /// Per-object x and y coordinate buffers, grown to the largest detection count seen and emptied
    /// at the end of every frame.
    /// </summary>
    private readonly List<List<short>> xs = new List<List<short>>();
    private readonly List<List<short>> ys = new List<List<short>>();
    /// <summary>
    /// Silhouette encoders keyed by class index; only the first class index gets an encoder.
    /// </summary>
    private readonly SortedList<int, Gardalor.Analysis.IImageEncoder> m_PartIdentifiers = new SortedList<int, Gardalor.Analysis.IImageEncoder>();
    private readonly ContourOptimizer m_ContourOptimizer = new ContourOptimizer();


    public MotionMapBuilder(CascadeSettings settings, string path)
    {
        m_Settings = settings ?? new CascadeSettings();

        m_Bricks = new System.Collections.Generic.List<IHumanClassifier>();
        // In precise mode the precise detector runs before the HOG detector, which is always
        // added.
        if(m_Settings.IsPreciseMode)
            m_Bricks.Add(new PreciseMotionDetector());

        m_Bricks.Add(new HogHumanDetector());

        foreach (IHumanClassifier r in m_Bricks)
        {
            r.Initialize(m_Settings);
        }
        InitBPartIdentifier(path);

    }

    private void InitBPartIdentifier(string path)
    {
        int i = ClassTable.ClassIndices[0];
        Gardalor.Analysis.IImageEncoder p = m_Settings.Points.CreateEncoder(path,i);
        m_PartIdentifiers.Add(i, p);
    }

    public MotionMap ProcessFrame(ImageData originalImageData, MotionMap inputMotionMap, out ImageData outputImage)
    {
        List<DetectedObjectBase> od = FindMotionZone(originalImageData, inputMotionMap, out outputImage);
        MotionMap result = prepList2prepMotionMap(od, outputImage.Size);

        short[,] map = result.motionObjectMap;

        for (int i = 0; i < result.motionObjects.Count; i++)
        {
            MotionObject motionObject = result.motionObjects[i];
            MotionObjectDescription description = motionObject.ObjectDescription as MotionObjectDescription;
            if (description != null)
            {
                int actionIndex = description.ObjectTypeIndex;
                // The label k used in the map belongs to object k-1, so i+1 is the id the refiner
                // looks for in the map.
                short id = (short) (i + 1);
                m_ContourOptimizer.refiners[actionIndex](outputImage, map, id, motionObject); 
            }
        }

        return result;
    }

    private List<DetectedObjectBase> FindMotionZone(ImageData originalImageData, MotionMap inputMotionMap, out ImageData outputImage)
    {
        List<DetectedObjectBase> result = FindMotionZone1(originalImageData, inputMotionMap, out outputImage);
        result = DetectionMerger.MergeDetections(result);
        foreach (DetectedObjectBase od in result)
        {
            Point[] points = FeatureDrawingExtensions.GetFeaturePoints(od.layers, od.weight);
            od.SetSilhouette(GetObjectData(outputImage, od, points));
        }
        return result;
    }
    private List<DetectedObjectBase> FindMotionZone1(ImageData originalImageData, MotionMap inputMotionMap, out ImageData outputImage)
    {
        List<DetectedObjectBase> result = new List<DetectedObjectBase>();
        // Every classifier gets the original frame; outputImage ends as the last classifier's
        // image, or the original when there are no classifiers.
        outputImage = originalImageData;

        if (m_Bricks.Count == 0)
        {
            return result;
        }

        foreach (var r in m_Bricks)
        {
            List<DetectedObjectBase> l = r.ClassifyFrame(originalImageData, inputMotionMap, out outputImage);
            result.AddRange(l);
        }

        return result;
    }

    private byte[] GetObjectData(ImageData od, DetectedObjectBase data, Point[] boundary)
    {
        // Throws KeyNotFoundException when the detection's Id has no encoder.
        return m_PartIdentifiers[data.Id].Encode(od, data.Bounds, boundary);
    }

    private MotionMap prepList2prepMotionMap(System.Collections.Generic.List<DetectedObjectBase> objectDataList, Size dataImageSize)
    {
        int width = dataImageSize.Width;
        int height = dataImageSize.Height;
        m_map = new short[height, width];
        Array.Clear(m_map, 0, m_map.Length);
        int count;

        for (int i = 0; i < objectDataList.Count; i++)
        {
            DetectedObjectBase m = objectDataList[i];
            int blobWidth = m.Width;
            int blobHeight = m.Height;
            int blobX0 = m.X;
            int blobY0 = m.Y;

            if (objectDataList[i].silhouette != null)
            {
                unsafe
                {
                    // The silhouette is read as a row-major blobWidth by blobHeight mask placed at
                    // the blob's offset; where silhouettes overlap the later detection's label
                    // wins, and pixels past the right or bottom edge are dropped.
                    fixed (byte* image = objectDataList[i].silhouette)
                    {
                        for (int y = 0; y < blobHeight; y++)
                        {
                            for (int x = 0; x < blobWidth; x++)
                            {
                                int cc = y*blobWidth + x;
                                if (image[cc] > 0)
                                {
                                    if (y + blobY0 < height && x + blobX0 < width)
                                    {
                                        m_map[(short)(y + blobY0), (short)(x + blobX0)] = (short)(i + 1);
                                    }
                                }
                            }
                        }
                    }
                }

            }
        }
        if (xs.Count < objectDataList.Count)
        {
            for (int i = xs.Count; i < objectDataList.Count; i++)
            {
                xs.Add(new List<short>(256));
                ys.Add(new List<short>(256));
            }
        }

        // The scan is row-major, so each object's coordinates come out sorted by y and then by x.
        for (int y = 0; y < height; y++)
        {
            for (int x = 0; x < width; x++)
            {
                var index = (int)m_map[y, x] - 1;
                if (index < 0) continue;
                xs[index].Add((short)x);
                ys[index].Add((short)y);
            }
        }

        // After an earlier frame with more detections, xs can be longer than this frame's list;
        // those extra buffers are empty and get skipped.
        count = xs.Count;

        var motionList = new List<MotionObject>(count);
        for (int i = 0; i < count; i++)
        {
            // A detection with no pixels left in the map, e.g. one fully covered by later ones,
            // gets no MotionObject, so motionList positions can differ from detection indices.
            if (xs[i].Count == 0)
            {
                continue;
            }
            var ratObj = new MotionObject(xs[i].ToArray(), ys[i].ToArray(),  (short)width, (short)height);
            DetectedObjectBase od = objectDataList[i];
            ratObj.ObjectDescription = od.CreateDescription(false);
            motionList.Add(ratObj);
        }

        for (int i = 0; i < xs.Count; i++)
        {
            xs[i].Clear();
            ys[i].Clear();
        }

        // Relabels the map to motionList positions: with detections 0, 1 and 2, where 1 kept no
        // pixels, detection 2 becomes object 1 and its label changes from 3 to 2, matching the ids
        // ProcessFrame passes to refiners.
        for (int i = 0; i < motionList.Count; i++)
        {
            MotionObject mo = motionList[i];
            for (int j = 0; j < mo.motionX.Length; j++)
                m_map[mo.motionY[j], mo.motionX[j]] = (byte)(i + 1);
        }

        return new MotionMap(m_map, motionList) { Source = MotionMapSource.HumanDetector };
    }

    public void Dispose()
    {
        foreach (IHumanClassifier r in m_Bricks)
        {
            r.Dispose();
        }
    }
}
