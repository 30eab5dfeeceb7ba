/*
 * Detects objects with a set of tree classifiers, each loaded from a cl.xml file in a subfolder of
 * the data directory. Each classifier has its own window size, read from ObjectId (width) and
 * ClusterId (height). ClassifyFrame widens each motion rectangle into a search region and derives
 * a range of object heights from the scene settings. Detect then steps through those heights in
 * 10% increments: for each one it picks a classifier, shrinks the image so the object fits that
 * classifier's window, and rebuilds the shared feature frame. It slides the window over the
 * regions and maps hits back to the coordinates of the image it returns.
 */
using CommonTools.Indexing;
using Gardalor;
using Gardalor.Analysis;
using Gardalor.Analysis.Classifier;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Xml;

public class TreeClassifierDetector : IDisposable, IHumanClassifier
{
    private IObjectList searchRange;
    /// <summary>
    /// One feature processor is shared by every scale and classifier, so PrepareFeatures must
    /// refill it for each resized image before any Classify call uses it.
    /// </summary>
    private IFrameProcessor featureFrame;
    /// <summary>
    /// List order matters: FindClassifier searches it from the end, and ClassifyFrame takes the
    /// first entry's ClusterId as the smallest window height.
    /// </summary>
    protected readonly List<IClusterClassifier> classifiers = new List<IClusterClassifier>();
    private CascadeSettings settings;

    public void Initialize(CascadeSettings cascadeSettings)
    {
        string directory = Path.Combine(AppInfo.GetAppPath(), ClassifierParameters.DataFolder, "cc");
        Load(cascadeSettings, directory);
    }

    protected void Load(CascadeSettings cascadeSettings, string directory)
    {
        settings = cascadeSettings;
        if (!Directory.Exists(directory))
        {
            throw new DirectoryNotFoundException(string.Format("Не найден каталог классификатора + AppInfo.AppPath = {0}, ClassifierParameters.ClassifierPath = {1}", AppInfo.GetAppPath(), "cc"));
        }

        // Both feature objects must exist before any frame is classified, so they are taken here,
        // before the classifiers are read.
        searchRange = settings.Features.GetObjectList();
        featureFrame = settings.Features.GetFrameProcessor();
        LoadFromDirectory(directory);
    }

    /// <summary>
    /// Reads every immediate subfolder that contains cl.xml and skips subfolders without one. Each
    /// tree gets the MinScore threshold and is kept unless IsUnsupported rejects it. Any exception
    /// is logged and stops the loop, so trees loaded before the failure stay in the list.
    /// </summary>
    protected void LoadFromDirectory(string directory)
    {
        try
        {
            using (IEnumerator<string> enumerator = Directory.GetDirectories(directory).ToList<string>().GetEnumerator())
            {
                while (enumerator.MoveNext())
                {
                    string path = Path.Combine(enumerator.Current, "cl.xml");
                    if (File.Exists(path))
                    {
                        using (FileStream fileStream = new FileStream(path, FileMode.Open))
                        {
                            ClassifierTree classifier = ReadClassifier(fileStream);
                            classifier.SetThreshold(settings.MinScore);

                            if (!IsUnsupported(classifier, settings.CameraPositions))
                            {
                                classifiers.Add(classifier);
                            }
                        }
                    }
                }
            }
        }
        catch (Exception ex)
        {
            ErrorLogger.LogError("Ошибка при инициализации классификаторов: " + ex.Message);
        }
    }

    private ClassifierTree ReadClassifier(FileStream stream)
    {
        XmlReaderSettings readerSettings = new XmlReaderSettings { IgnoreWhitespace = true };
        XmlReader reader = XmlReader.Create(stream, readerSettings);
        TreeClassifierXmlReader treeClassifierXmlReader = new TreeClassifierXmlReader();
        ClassifierTree classifier = new ClassifierTree();
        treeClassifierXmlReader.ReadFromXml(reader, classifier);
        return classifier;
    }

    /// <summary>
    /// Maps each level of the tree to a class kind and checks it against the classes allowed for
    /// the camera positions. If all levels are rejected the tree is unsupported, and if none are it
    /// is kept. In a mixed case the decision goes to the tree's CheckLevels with the rejected
    /// levels.
    /// </summary>
    private bool IsUnsupported(ClassifierTree classifier, CamerasPositions positions)
    {
        List<PossibleClasses> allowedClasses = ClassProvider.GetClasses(positions);
        List<int> levels = classifier.GetLevels();
        List<int> rejectedLevels = new List<int>(levels.Count);

        foreach (int level in levels)
        {
            PossibleClasses kind = ClassTable.GetKind(level);
            if (!allowedClasses.Contains(kind))
            {
                rejectedLevels.Add(level);
            }
        }

        if (rejectedLevels.Count == levels.Count)
        {
            return true;
        }
        if (rejectedLevels.Count == 0)
        {
            return false;
        }
        return classifier.CheckLevels(rejectedLevels);
    }

    public List<DetectedObjectBase> ClassifyFrame(ImageData image, MotionMap motionMap, out ImageData processedImage)
    {
        // With no classifiers loaded, the frame is returned unchanged with no detections.
        if (classifiers.Count == 0)
        {
            processedImage = image;
            return new List<DetectedObjectBase>();
        }

        List<Rectangle> regions = ExpandMotionRegions(image, motionMap);
        // The lower bound is the larger of 90% of the first classifier's window height and
        // MinScaleY of the frame height. Example: window 64 and a 480-row frame with MinScaleY 0.1
        // give max(57, 48) = 57. The upper bound is MaxScaleY of the frame height, capped at the
        // frame height.
        int classifierHeight = (int)(classifiers[0].ClusterId * 0.9);
        int sceneMinHeight = (int)(settings.MinScaleY * (double)image.Size.Height);
        int minHeight = Math.Max(classifierHeight, sceneMinHeight);
        int maxHeight = Math.Min(image.Size.Height, (int)(settings.MaxScaleY * (double)image.Size.Height));
        const int step = 2;
        return Detect(image, minHeight, maxHeight, classifiers, regions, step, settings.IntegralImageSource, out processedImage, true);
    }

    /// <summary>
    /// Maps each motion rectangle from map cells to image pixels, using the width ratio for both
    /// axes. It then adds half the width on each side and 20% of the height above and below, and
    /// clamps the result to the image. Example: a 160-wide map on a 640-wide image gives ratio 4,
    /// so map columns 10..20 become 40..80 (width 41) and widen to 20..100.
    /// </summary>
    private static List<Rectangle> ExpandMotionRegions(ImageData image, MotionMap motionMap)
    {
        List<Rectangle> regions = new List<Rectangle>();
        int imageWidth = image.Size.Width;
        int imageHeight = image.Size.Height;
        double ratio = (double)image.Size.Width / (double)motionMap.Width;
        int count = motionMap.motionObjects.Count;

        for (int i = 0; i < count; i++)
        {
            System.Windows.Rect rect = motionMap.motionObjects[i].GetRect();
            int mapLeft = Math.Max((int)rect.Left, 0);
            int mapTop = Math.Max((int)rect.Top, 0);
            int mapRight = Math.Min((int)rect.Right, motionMap.Width - 1);
            int mapBottom = Math.Min((int)rect.Bottom, motionMap.Height - 1);
            double left = mapLeft * ratio;
            double right = mapRight * ratio;
            double top = mapTop * ratio;
            double bottom = mapBottom * ratio;
            double width = right - left + 1d;
            double height = bottom - top + 1d;
            left -= (int)(width * 0.5);
            right += (int)(width * 0.5);
            top -= (int)(height * 0.2);
            bottom += (int)(height * 0.2);
            left = Math.Max(left, 0d);
            top = Math.Max(top, 0d);
            right = Math.Min(right, (double)(imageWidth - 1));
            bottom = Math.Min(bottom, (double)(imageHeight - 1));
            Rectangle region = new Rectangle((int)left, (int)top, (int)(right - left + 1d), (int)(bottom - top + 1d));
            regions.Add(region);
        }

        return regions;
    }

    /// <summary>
    /// Returns an empty list when there are no regions or no candidates; processedImage is then the
    /// input image.
    /// </summary>
    protected List<DetectedObjectBase> Detect(
        ImageData image, int minHeight, int maxHeight, List<IClusterClassifier> candidates, List<Rectangle> regions,
        int step, PerspectiveModel context, out ImageData processedImage, bool checkScale)
    {
        bool scaleChosen = false;
        double chosenScale = 1.0;
        processedImage = image;

        if (regions == null || candidates == null || candidates.Count == 0)
        {
            return new List<DetectedObjectBase>();
        }

        int objectHeight = minHeight;
        List<DetectedObjectBase> found = new List<DetectedObjectBase>();
        List<DetectedObjectBase> results = new List<DetectedObjectBase>();

        while (objectHeight <= maxHeight)
        {
            // The window should hold the object with some margin, so the target is the object
            // height divided by 0.9, truncated. Example: 57 becomes 63.
            int targetHeight = (int)(objectHeight / 0.9);
            IClusterClassifier classifier = FindClassifier(candidates, targetHeight);

            if (classifier != null)
            {
                int windowWidth = classifier.ObjectId;
                int windowHeight = classifier.ClusterId;
                // The image is shrunk by this factor so that an object of targetHeight pixels
                // fills the classifier's window. Example: target 120 with a 60-row window gives
                // scale 2, which halves the image.
                double scale = (double)targetHeight / (double)windowHeight;
                ImageData scaled = ResizeImage(image, scale);
                int width = scaled.Size.Width;
                int height = scaled.Size.Height;
                double minProb = classifier.GetMinHeight();
                IFrameProcessor features = PrepareFeatures(classifier, scaled);

                foreach (Rectangle rectangle in regions)
                {
                    if (FitsScale(rectangle, scale, windowHeight, height, image.Size.Height, checkScale))
                    {
                        // The first scale at which any region fits becomes the returned image and
                        // the scale used for the final mapping; later scales only add hits.
                        if (!scaleChosen)
                        {
                            processedImage = scaled;
                            chosenScale = scale;
                            scaleChosen = true;
                        }

                        int left = (int)((double)rectangle.Left / scale);
                        int top = (int)((double)rectangle.Top / scale);
                        int right = (int)((double)rectangle.Right / scale);
                        int bottom = (int)((double)rectangle.Bottom / scale);
                        left = Math.Max(0, left);
                        right = Math.Min(width - 1, right);
                        top = Math.Max(0, top);
                        bottom = Math.Min(height - 1, bottom);
                        // Pulling the right and bottom limits in by the window size minus one
                        // keeps every window placed at x < right and y < bottom inside the scaled
                        // image.
                        right -= windowWidth - 1;
                        bottom -= windowHeight - 1;

                        for (int y = top; y < bottom; y += step)
                        {
                            // Rows failing the perspective check for this window height are
                            // skipped entirely, before any column is classified.
                            if (GeometryChecks.IsHeightConsistent(y, windowHeight, 0.9, height, context, minProb))
                            {
                                for (int x = left; x < right; x += step)
                                {
                                    double score;
                                    List<LayerStack> layers = new List<LayerStack>();
                                    // Classify returns -1 when there is no hit; otherwise it
                                    // returns a class id that the ClassTable factory uses to build
                                    // the object. Each window gets a fresh layer list that is
                                    // attached to the hit.
                                    int classId = classifier.Classify(features, x, y, 1.0, out score, layers);

                                    if (classId != -1)
                                    {
                                        // The hit is multiplied by scale, so it is stored in the
                                        // coordinates of the input image.
                                        DetectedObjectBase item = ClassTable.InvokeFactory(
                                            (int)((double)x * scale),
                                            (int)((double)y * scale),
                                            (int)((double)windowWidth * scale),
                                            (int)((double)windowHeight * scale), scale, classId, score);
                                        item.layers = layers;
                                        found.Add(item);
                                    }
                                }
                            }
                        }
                    }
                }
            }

            // Heights grow by 10% per step, truncated to whole pixels. Example: 57, 62, 68, 74.
            objectHeight = (int)((double)objectHeight * 1.1);
        }

        // Dividing by chosenScale converts every hit from input-image coordinates into those of
        // processedImage, whichever scale found it.
        foreach (DetectedObjectBase target in found)
        {
            DetectedObjectBase rescaled = ClassTable.InvokeFactory(
                (int)((double)target.X / chosenScale),
                (int)((double)target.Y / chosenScale),
                (int)((double)target.Width / chosenScale),
                (int)((double)target.Height / chosenScale), (double)target.weight / chosenScale,
                target.Id, target.score);
            rescaled.layers = target.layers;
            results.Add(rescaled);
        }

        return results;
    }

    /// <summary>
    /// Always true when checkScale is false. Otherwise it projects the region's rows into the
    /// scaled image and accepts when the window fits in them but is more than half their count, or
    /// when the region spans the whole image height. Example: 200 rows at scale 2 give 100 rows, so
    /// a 60-row window passes and a 40-row one fails.
    /// </summary>
    private static bool FitsScale(Rectangle region, double scale, int windowHeight, int scaledHeight, int imageHeight, bool checkScale)
    {
        bool result = false;

        if (!checkScale)
        {
            return true;
        }

        int top = (int)((double)region.Top / scale);
        int bottom = (int)((double)region.Bottom / scale);
        top = Math.Max(0, top);
        bottom = Math.Min(scaledHeight - 1, bottom);

        if (((windowHeight <= bottom - top + 1 && windowHeight > (bottom - top + 1) / 2) || region.Height == imageHeight))
        {
            result = true;
        }

        return result;
    }

    /// <summary>
    /// Returns the last candidate in list order whose window height does not exceed the target, or
    /// null when every candidate is taller. In that case the height step is skipped.
    /// </summary>
    private static IClusterClassifier FindClassifier(List<IClusterClassifier> candidates, int targetHeight)
    {
        int index = candidates.Count - 1;

        while (index >= 0 && candidates[index].ClusterId > targetHeight)
        {
            index--;
        }

        if (index < 0)
        {
            return null;
        }

        return candidates[index];
    }

    private static ImageData ResizeImage(ImageData image, double scale)
    {
        byte[] data = image.Data;
        int width = image.Size.Width;
        int height = image.Size.Height;
        // Example: a 640x480 image at scale 2 becomes 320x240. When the width does not change, the
        // source bytes are used directly and no resize is done.
        int scaledWidth = (int)((double)width / scale);
        int scaledHeight = (int)((double)height / scale);
        ImageData buffer = PixelBufferFactory.Create(scaledWidth, scaledHeight, 24);
        int stride = buffer.Stride;
        byte[] pixels = buffer.Data;

        if (scaledWidth == width)
        {
            pixels = data;
        }
        else
        {
            ImageResizer.Resize(data, ref pixels, width, height, 3, image.Stride, scaledWidth, scaledHeight, ref stride, IppScaleQuality.Fast);
        }

        ImageData result = new ImageData();
        result.Data = pixels;
        result.Size = new Size(scaledWidth, scaledHeight);
        result.Stride = stride;
        return result;
    }

    /// <summary>
    /// Refreshes the shared search range and feature frame for this image size, then hands the
    /// frame to the classifier. The returned object is the shared field, so it is overwritten when
    /// the next scale is prepared.
    /// </summary>
    private IFrameProcessor PrepareFeatures(IClusterClassifier classifier, ImageData image)
    {
        searchRange.ShiftRange(image.Size.Width, image.Size.Height);
        featureFrame.ProcessFrame(image.Data, image.Size.Width, image.Size.Height, image.Stride, searchRange, Rectangle.Empty);
        classifier.Update(featureFrame);
        return featureFrame;
    }

    public void Dispose()
    {
        // Only a search range that is a FeatureSearch is disposed.
        if (searchRange is FeatureSearch)
        {
            ((FeatureSearch)searchRange).Dispose();
        }
    }
}
