/*
 * Finds objects in a frame and returns them as a labelled motion map. Detect calls FindPersons,
 * which gathers boxes in two ways: it keeps motion objects that the calibration accepts as they
 * are, and it runs a multi-scale sliding-window scan (ScanFrame) around the others. It then merges
 * the boxes and asks a per-class encoder for a byte mask. BuildMotionMap paints those masks into a
 * label grid and groups the pixels into MotionObjects, after which Detect runs a per-object
 * processor. The constructor loads classifiers and encoders once, and every call on an instance
 * reuses the label buffers and the single region collection and processor.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using Gardalor;
using Gardalor.Analysis;
using Gardalor.Analysis.Classifier;
using System.IO;
using System.Xml;

public class MotionClassifier : IDisposable
{
    private short[,] labelMap;
    private readonly CameraCalibration calibration;
    /// <summary>
    /// Coordinate buffers per label: index i holds the pixels of label i+1. They grow to the
    /// largest region count seen and are cleared, not freed, after each build, so their Count can
    /// exceed the current region count.
    /// </summary>
    private readonly List<List<short>> pointsX = new List<List<short>>();
    private readonly List<List<short>> pointsY = new List<List<short>>();
    /// <summary>
    /// Order matters: SelectClassifier searches from the end and FindCandidates takes its minimum
    /// size from element 0. Nothing here sorts the list, so the order is the one
    /// Directory.GetDirectories returns.
    /// </summary>
    public readonly List<IMotionAnalyzer> classifiers = new List<IMotionAnalyzer>();
    /// <summary>
    /// Keyed by class id. It is filled only when the calibration reports IsReady, and EncodeMask
    /// indexes it directly, so a box whose class has no encoder throws KeyNotFoundException.
    /// </summary>
    private readonly SortedList<int, Gardalor.Analysis.IImageEncoder> encoders = new SortedList<int, Gardalor.Analysis.IImageEncoder>();
    /// <summary>
    /// Static, so all instances share it. It holds the largest raw hit count seen by any scan and
    /// serves only as the starting capacity of the hit lists.
    /// </summary>
    private static int maxCandidateCount;
    private readonly IRegionCollection regionCollection;
    private readonly IFrameRegionProcessor regionProcessor;
    private readonly RegionSearcher regionSearcher;
    private readonly MotionMapProcessors mapProcessors = new MotionMapProcessors();
    /// <summary>
    /// Measure factor passed to IsScaleMatch for boxes taken straight from motion objects. The
    /// scanner uses each classifier's own GetMeasureScale instead.
    /// </summary>
    private const double MotionBoxMeasureScale = 1.8;
    /// <summary>
    /// Score given to every motion-derived box, since no classifier scored it.
    /// </summary>
    private const double MotionBoxScore = 0.001;

    /// <summary>
    /// Throws DirectoryNotFoundException before anything loads when the classifier folder is
    /// missing. Classifiers are loaded before the region collection and processor are created from
    /// the calibration store.
    /// </summary>
    public MotionClassifier(CameraCalibration config, string classifiersPath)
    {
        calibration = config ?? new CameraCalibration();
        if (!Directory.Exists(classifiersPath))
        {
            throw new DirectoryNotFoundException(string.Format("Не найден каталог классификатора + AppInfo.AppPath = {0}, ClassifierParameters.ClassifierPath = {1}", AppInfo.GetAppPath(), "cc"));
        }
        LoadClassifiers(classifiersPath, config.IsReady);
        regionCollection = calibration.Store.CreateRegionCollection();
        regionProcessor = calibration.Store.CreateRegionProcessor();
        regionSearcher = new RegionSearcher(10, 4, calibration.CameraPosition);
    }

    /// <summary>
    /// Loads each immediate subdirectory that contains cl.xml. One try block covers the whole loop,
    /// so the first failure is logged and stops further loading while construction still succeeds.
    /// With an empty list, FindCandidates returns no boxes.
    /// </summary>
    private void LoadClassifiers(string classifiersPath, bool prioritizeLastTraining)
    {
        try
        {
            var subdirs = Directory.GetDirectories(classifiersPath);
            foreach (var dir in subdirs)
            {
                var clPath = Path.Combine(dir, "cl.xml");
                if (File.Exists(clPath))
                {
                    using (var fs = new FileStream(clPath, FileMode.Open))
                    {
                        var classifier = ReadClassifier(fs);
                        // The offset is applied before the class filter, so kept classifiers
                        // always carry it.
                        classifier.SetOffset(calibration.Offset);
                        if (!IsClassifierUnused(classifier, calibration.CameraPosition))
                        {
                            var iConfigs = classifier.GetClassIds();
                            // When the flag is false no encoder is loaded, and masking later fails
                            // for any detected box.
                            if (prioritizeLastTraining)
                            {
                                LoadEncoders(classifiersPath, iConfigs);
                            }
                            classifiers.Add(classifier);
                        }
                    }
                }
            }
        }
        catch (Exception exception)
        {
            Logger.Error("Ошибка при инициализации классификаторов: " + exception.Message);
        }
    }

    private void LoadEncoders(string classifiersPath, List<int> lastTrainIds)
    {
        // Capacity grows by the full id count. An id already present is skipped, so a class shared
        // by several classifiers keeps the first encoder loaded for it.
        encoders.Capacity += lastTrainIds.Count;
        foreach (int id in lastTrainIds)
        {
            if (!encoders.ContainsKey(id))
            {
                var iCameraParameters = calibration.Loader.LoadEncoder(classifiersPath, id);
                encoders.Add(id, iCameraParameters);
            }
        }
    }

    /// <summary>
    /// Parses the XML with whitespace ignored into a new ClassifierModel. The caller owns the
    /// stream and closes it.
    /// </summary>
    private ClassifierModel ReadClassifier(FileStream fs)
    {
        var setts = new XmlReaderSettings { IgnoreWhitespace = true };
        var reader = XmlReader.Create(fs, setts);
        var xmlReader = new TreeClassifierXmlReader();
        var treeClassifier = new ClassifierModel();
        xmlReader.ReadFromXml(reader, treeClassifier);
        return treeClassifier;
    }

    /// <summary>
    /// Returns true (drop) when none of the classifier's classes is allowed for this camera
    /// position, and false (keep unchanged) when all are. Otherwise ExcludeClasses decides.
    /// Example: ids {3, 5, 7} where only the class of 5 is allowed gives excludedIds {3, 7}, a
    /// partial set, so ExcludeClasses(3, 7) gives the result.
    /// </summary>
    private bool IsClassifierUnused(ClassifierModel classifier, CamerasPositions cameraPosition)
    {
        var includeClasses = ClassProvider.GetClasses(cameraPosition);
        var iConfigs = classifier.GetClassIds();
        var excludedIds = new List<int>(iConfigs.Count);
        foreach (int classId in iConfigs)
        {
            var iClassesEnum = ClassificationTables.GetClass(classId);
            if (!includeClasses.Contains(iClassesEnum))
            {
                excludedIds.Add(classId);
            }
        }
        if (excludedIds.Count == iConfigs.Count)
        {
            return true;
        }
        if (excludedIds.Count == 0)
        {
            return false;
        }
        return classifier.ExcludeClasses(excludedIds);
    }

    /// <summary>
    /// The map is sized to includeImage2, the downscaled image chosen by the scan, or the full
    /// frame when no scale was chosen. Label i+1 in the grid is the object at index i, which
    /// BuildMotionMap's final relabelling guarantees.
    /// </summary>
    public MotionMap Detect(ImageData frame, MotionMap motionMap, out ImageData includeImage2)
    {
        var personsObjects = FindPersons(frame, motionMap, out includeImage2);
        var resultMap = BuildMotionMap(personsObjects, includeImage2.Size);
        var motionObjectMap = resultMap.motionObjectMap;
        
        for (int i = 0; i < resultMap.motionObjects.Count; i++)
        {
            var motionObject = resultMap.motionObjects[i];
            var personObjectDescription = motionObject.ObjectDescription as MotionDescriptionBase;
            if (personObjectDescription != null)
            {
                // The description's processor index picks the handler. Objects whose description
                // is not a MotionDescriptionBase get no processing.
                var cameraPosition = (int)personObjectDescription.GetProcessorIndex();
                var objectLabel = (short)(i + 1);
                mapProcessors.Processors[cameraPosition](includeImage2, motionObjectMap, objectLabel, motionObject);
            }
        }
        return resultMap;
    }

    /// <summary>
    /// Merging happens before masking, so each mask is encoded once per merged box from the box's
    /// cascades and scale.
    /// </summary>
    private List<DetectionBox> FindPersons(ImageData fullFrame, MotionMap motionMap, out ImageData includeImageP2)
    {
        var preliminaryBoundingBoxes = FindCandidates(fullFrame, motionMap, regionSearcher, out includeImageP2);
        preliminaryBoundingBoxes = SegmentationHelper.MergeBoxes(preliminaryBoundingBoxes);

        foreach (var boundingBox in preliminaryBoundingBoxes)
        {
            Point[] polygonPoints = BoxDrawingExtensions.CollectPoints(boundingBox.Cascades, boundingBox.Scale);
            var bitmap = EncodeMask(fullFrame, boundingBox, polygonPoints);
            boundingBox.SetMask(bitmap);
        }
        return preliminaryBoundingBoxes;
    }

    /// <summary>
    /// Motion-derived boxes that pass the calibration check skip scanning. Every other motion
    /// object becomes a search rectangle in full-frame pixels: it is scaled up, widened by half its
    /// width on each side and grown by a fifth of its height above and below, then clipped.
    /// Example: motion map 320 wide, frame 640, so frameScale is 2. Bounds x 10..29 and y 20..59
    /// become x 20..58 (width 39) and y 40..118 (height 79). After (int)(39*0.5)=19 and
    /// (int)(79*0.2)=15, the rectangle is (1, 25, 77, 109).
    /// </summary>
    private List<DetectionBox> FindCandidates(ImageData fullFrame, MotionMap motionMap, RegionSearcher binaryMapPool, out ImageData includeImageP2)
    {
        var rectangleList = new List<Rectangle>();
        var foundBoxes = new List<DetectionBox>();
        // With no classifiers, the full frame becomes the include image and no boxes are returned.
        if (classifiers.Count == 0)
        {
            includeImageP2 = fullFrame;
            return foundBoxes;
        }
        
        double frameScale = fullFrame.Size.Width / (double)motionMap.Width;
        int width = fullFrame.Size.Width;
        int height = fullFrame.Size.Height;
        var motionBoxes = new List<DetectionBox>();
        
        int objectCount = motionMap.motionObjects.Count;
        for (int index = 0; index < objectCount; index++)
        {
            var iRectangle = IndexBuilder.GetBounds(motionMap.motionObjects[index]);
            int left = Math.Max((int)iRectangle.Left, 0);
            int top = Math.Max((int)iRectangle.Top, 0);
            // Bounds are clipped to the motion map so the class search and box size stay inside
            // it.
            int right = Math.Min((int)iRectangle.Right, motionMap.Width - 1);
            int bottom = Math.Min((int)iRectangle.Bottom, motionMap.Height - 1);
            bool needsScan = true;
            
            if (calibration.IsEnabled)
            {
                int classId = binaryMapPool.FindClass(motionMap.motionObjects[index], new Size(motionMap.Width, motionMap.Height), calibration);
                if (classId != -1)
                {
                    var box = ClassificationTables.CreateBox(left, top, right - left + 1, bottom - top + 1, 1.0, classId, MotionBoxScore);
                    box.IsFromMotion = true;
                    // A motion box is accepted only when the calibrated height at its bottom row
                    // fits its pixel height. Otherwise the object falls through to scanning.
                    if (IsScaleMatch(box.Top, box.Height, 1.0, motionMap.Height, calibration.Setup, MotionBoxMeasureScale))
                    {
                        motionBoxes.Add(box);
                        needsScan = false;
                    }
                }
            }
            
            if (needsScan)
            {
                double scaledLeft = left * frameScale;
                double scaledRight = right * frameScale;
                double scaledTop = top * frameScale;
                double scaledBottom = bottom * frameScale;
                double scaledWidth = scaledRight - scaledLeft + 1.0;
                double scaledHeight = scaledBottom - scaledTop + 1.0;
                scaledLeft -= (int)(scaledWidth * 0.5);
                scaledRight += (int)(scaledWidth * 0.5);
                scaledTop -= (int)(scaledHeight * 0.2);
                scaledBottom += (int)(scaledHeight * 0.2);
                scaledLeft = Math.Max(scaledLeft, 0.0);
                scaledTop = Math.Max(scaledTop, 0.0);
                scaledRight = Math.Min(scaledRight, width - 1);
                scaledBottom = Math.Min(scaledBottom, height - 1);
                var iRectangle2 = new Rectangle((int)scaledLeft, (int)scaledTop, (int)(scaledRight - scaledLeft + 1.0), (int)(scaledBottom - scaledTop + 1.0));
                
                rectangleList.Add(iRectangle2);
            }
        }

        // The smallest scan size is the larger of 90% of the first classifier's window and the
        // calibrated StepSizeY fraction of the frame height. Example: window 40 gives 36, and
        // StepSizeY 0.1 on a 480 frame gives 48, so scanning starts at 48. The largest size is
        // capped at the frame height.
        int classifierMinHeight = (int)(classifiers[0].WindowHeight * 0.9);
        int calibrationMinHeight = (int)(calibration.StepSizeY * fullFrame.Size.Height);
        int iMinMeasurement = Math.Max(classifierMinHeight, calibrationMinHeight);
        int iMaxMeasurement = Math.Min(fullFrame.Size.Height, (int)(calibration.MaxScaleY * fullFrame.Size.Height));
        int iStep = 2;
        
        foundBoxes = ScanFrame(fullFrame, iMinMeasurement, iMaxMeasurement, classifiers, rectangleList, iStep, calibration.Setup, out includeImageP2, true);
        // Scan results come back in include-image coordinates. Motion boxes, which are in
        // motion-map coordinates, are rescaled by the same width ratio so both lists share one
        // system.
        double includeScale = includeImageP2.Size.Width / (double)motionMap.Width;
        
        if (includeScale != 1.0)
        {
            foreach (var iBox in motionBoxes)
            {
                var originalBox = iBox.Bounds;
                var newBox = new Rectangle(
                    (int)(originalBox.Left * includeScale),
                    (int)(originalBox.Top * includeScale),
                    (int)(originalBox.Width * includeScale),
                    (int)(originalBox.Height * includeScale)
                );
                iBox.Bounds = newBox;
            }
        }
        
        // Motion-derived boxes come first in the returned list and scanned boxes follow.
        if (foundBoxes.Count > 0)
        {
            motionBoxes.AddRange(foundBoxes);
        }

        return motionBoxes;
    }

    private byte[] EncodeMask(ImageData frame, DetectionBox boundingBox, Point[] polygonPoints)
    {
        return encoders[boundingBox.ClassId]
            .Encode(frame, boundingBox.Bounds, polygonPoints);
    }

    /// <summary>
    /// Later regions overwrite earlier ones where masks overlap. Each mask is read row-major with
    /// regionW*regionH bytes, any nonzero byte marks a pixel, and pixels past the right or bottom
    /// edge are dropped. A region with a null mask, or one fully painted over, gets no
    /// MotionObject. The last loop therefore renumbers the grid by object index. Example: if region
    /// 1 of {0, 1, 2} is fully covered by region 2, labels 1 and 3 survive and become 1 and 2.
    /// </summary>
    private unsafe MotionMap BuildMotionMap(List<DetectionBox> classifiedRegions, Size imageSize)
    {
        int width = imageSize.Width;
        int height = imageSize.Height;
        labelMap = new short[height, width];
        Array.Clear(labelMap, 0, labelMap.Length);
        
        for (int i = 0; i < classifiedRegions.Count; i++)
        {
            DetectionBox region = classifiedRegions[i];
            int regionW = region.Width;
            int regionH = region.Height;
            int regionX = region.Left;
            int regionY = region.Top;

            if (classifiedRegions[i].Mask != null)
            {
                fixed (byte* bitmapData = classifiedRegions[i].Mask)
                {
                    for (int ry = 0; ry < regionH; ry++)
                    {
                        for (int rx = 0; rx < regionW; rx++)
                        {
                            int pixelIndex = ry * regionW + rx;
                            if (bitmapData[pixelIndex] > 0 && ry + regionY < height && rx + regionX < width)
                            {
                                labelMap[(short)(ry + regionY), (short)(rx + regionX)] = (short)(i + 1);
                            }
                        }
                    }
                }
            }
        }

        for (int i = pointsX.Count; i < classifiedRegions.Count; i++)
        {
            pointsX.Add(new List<short>(256));
            pointsY.Add(new List<short>(256));
        }

        // A raster scan, so each object's coordinate arrays are ordered by row, then by column.
        for (int y = 0; y < height; y++)
        {
            for (int x = 0; x < width; x++)
            {
                int labelIndex = labelMap[y, x] - 1;
                if (labelIndex >= 0)
                {
                    pointsX[labelIndex].Add((short)x);
                    pointsY[labelIndex].Add((short)y);
                }
            }
        }

        int labelCount = pointsX.Count;
        var motionObjects = new List<MotionObject>(labelCount);
        
        for (int i = 0; i < labelCount; i++)
        {
            // Buffers beyond this call's region count were cleared earlier and are empty, so this
            // check also skips them.
            if (pointsX[i].Count != 0)
            {
                var currentMotionObject = new MotionObject(
                    pointsX[i].ToArray(),
                    pointsY[i].ToArray(),
                    (short)width,
                    (short)height
                );

                // Index i still matches its region here because label i+1 was painted from region
                // i.
                var region = classifiedRegions[i];
                currentMotionObject.ObjectDescription = region.CreateDescription(false);
                motionObjects.Add(currentMotionObject);
            }
        }

        for (int i = 0; i < pointsX.Count; i++)
        {
            pointsX[i].Clear();
            pointsY[i].Clear();
        }
        
        for (int i = 0; i < motionObjects.Count; i++)
        {
            var motionObject = motionObjects[i];
            for (int j = 0; j < motionObject.motionX.Length; j++)
            {
                labelMap[motionObject.motionY[j], motionObject.motionX[j]] = (byte)(i + 1);
            }
        }
        
        return new MotionMap(labelMap, motionObjects) { Source = MotionMapSource.classification };
    }

    /// <summary>
    /// Walks sizes upward from minMeasurement by 10% (truncated) until past maxMeasurement. Each
    /// size becomes targetHeight = measurement/0.9, and the image is downscaled so the chosen
    /// classifier's window covers that many original pixels. Example: measurement 48 gives target
    /// 53. A 40-pixel window gives scale 1.325, so a 640x480 frame becomes 483x362, and the next
    /// measurement is 52. Hits are recorded in original-frame pixels and converted at the end.
    /// </summary>
    public List<DetectionBox> ScanFrame(ImageData frame, int minMeasurement, int maxMeasurement, List<IMotionAnalyzer> classifiers, List<Rectangle> rectangles, int step, ImageMask camParams, out ImageData includeImage2, bool isFirstIteration)
    {
        bool scaleChosen = false;
        double includeScale = 1.0;
        includeImage2 = frame;
        
        if (rectangles == null || classifiers == null || classifiers.Count == 0)
        {
            return new List<DetectionBox>();
        }
        
        int measurement = minMeasurement;
        var found = new List<DetectionBox>(maxCandidateCount);
        var result = new List<DetectionBox>(maxCandidateCount);
        
        while (measurement <= maxMeasurement)
        {
            int targetHeight = (int)(measurement / 0.9);
            var iClassifier = SelectClassifier(classifiers, targetHeight);
            
            if (iClassifier != null)
            {
                int windowWidth = iClassifier.WindowWidth;
                int windowHeight = iClassifier.WindowHeight;
                double scale = targetHeight / (double)windowHeight;
                var imageData = Downscale(frame, scale);
                int width = imageData.Size.Width;
                int height = imageData.Size.Height;
                double measureScale = iClassifier.GetMeasureScale();
                // Features are computed once per scale, before any rectangle is scanned, and the
                // returned processor is overwritten at the next scale.
                var intergalBinaryMap = ComputeFeatures(iClassifier, imageData);
                
                foreach (var iRectangle in rectangles)
                {
                    if (IsRegionSuitable(iRectangle, scale, windowHeight, height, frame.Size.Height, isFirstIteration))
                    {
                        // The first scale at which any rectangle is suitable fixes the include
                        // image and scale for the whole call.
                        if (!scaleChosen)
                        {
                            includeImage2 = imageData;
                            includeScale = scale;
                            scaleChosen = true;
                        }
                        
                        int left = (int)(iRectangle.Left / scale);
                        int top = (int)(iRectangle.Top / scale);
                        int right = (int)(iRectangle.Right / scale);
                        int bottom = (int)(iRectangle.Bottom / scale);
                        left = Math.Max(0, left);
                        right = Math.Min(width - 1, right);
                        top = Math.Max(0, top);
                        bottom = Math.Min(height - 1, bottom);
                        // The right and bottom limits are pulled in by the window size minus one,
                        // so every window position stays inside the clipped rectangle.
                        right -= windowWidth - 1;
                        bottom -= windowHeight - 1;
                        
                        for (int j = top; j < bottom; j += step)
                        {
                            // Rows are filtered by calibrated height before the columns are
                            // scanned, so a whole row is skipped when the window size cannot match
                            // an object standing at that row.
                            if (IsScaleMatch(j, windowHeight, 0.9, height, camParams, measureScale))
                            {
                                for (int l = left; l < right; l += step)
                                {
                                    var cascades = new List<ClassifierCascade>();
                                    int classId = iClassifier.Classify(intergalBinaryMap, l, j, 1.0, out double score, cascades);
                                    if (classId != -1)
                                    {
                                        var box = ClassificationTables.CreateBox(
                                            (int)(l * scale), (int)(j * scale), (int)(windowWidth * scale), (int)(windowHeight * scale), scale, classId, score);

                                        box.Cascades = cascades;
                                        found.Add(box);
                                    }
                                }
                            }
                        }
                    }
                }
            }
            measurement = (int)(measurement * 1.1);
        }

        // Hits are added only inside a suitable rectangle, so any hit means includeScale was set.
        // This loop divides by it to move boxes from frame pixels into include-image pixels.
        foreach (var box in found)
        {
            var scaledBox = ClassificationTables.CreateBox(
                (int)(box.Left / includeScale), (int)(box.Top / includeScale),
                (int)(box.Width / includeScale), (int)(box.Height / includeScale), box.Scale / includeScale,
                box.ClassId, box.Score);

            scaledBox.Cascades = box.Cascades;
            result.Add(scaledBox);
        }
        
        maxCandidateCount = Math.Max(maxCandidateCount, found.Count);
        return result;
    }

    /// <summary>
    /// Always true after the first iteration. On the first, the region's height in downscaled rows
    /// must be at least the window height and more than half the span (integer division), or the
    /// region must span the full frame height. Example: window 40 with span 70 passes (40 &gt; 35),
    /// but span 80 fails (40 &gt; 40 is false).
    /// </summary>
    private static bool IsRegionSuitable(Rectangle region, double rate, int classifierHeight, int imageHeight, int fullImageHeight, bool isFirstIteration)
    {
        bool flag = false;
        if (!isFirstIteration)
        {
            return true;
        }

        int top = (int)(region.Top / rate);
        int bottom = (int)(region.Bottom / rate);
        top = Math.Max(0, top);
        bottom = Math.Min(imageHeight - 1, bottom);
        
        if (classifierHeight <= bottom - top + 1 && classifierHeight > (bottom - top + 1) / 2 || region.Height == fullImageHeight)
        {
            flag = true;
        }
        return flag;
    }

    /// <summary>
    /// Without camera parameters every row matches. Otherwise the calibrated height must be
    /// strictly between 0.85 and 1.1 times classifierHeight*limitHeightRate.
    /// </summary>
    public static bool IsScaleMatch(int top, int classifierHeight, double limitHeightRate, int roiHeight, ImageMask camParams, double kMeasure)
    {
        bool flag = false;
        if (camParams == null)
        {
            return true;
        }
        
        double measuredHeight = ComputeScore(top, classifierHeight, roiHeight, camParams, kMeasure);
        
        double expectedHeight = classifierHeight * limitHeightRate;
        
        if (measuredHeight / expectedHeight < 1.1 && measuredHeight / expectedHeight > 0.85)
        {
            flag = true;
        }
        return flag;
    }

    /// <summary>
    /// Reads the calibrated height at the box's bottom row (offsetY + h), multiplies it by kMeasure
    /// and divides by the reference height of class index 0. Without parameters it returns 0.
    /// </summary>
    public static double ComputeScore(int offsetY, int h, int imageH, ImageMask cameraParameters, double kMeasure)
    {
        if (cameraParameters == null)
        {
            return 0.0;
        }
        
        double referenceHeight = ClassificationTables.GetReferenceHeight(0);
        return cameraParameters.GetHeightAt(imageH, offsetY + h, 0.0) * kMeasure / referenceHeight;
    }

    /// <summary>
    /// Scans back from the end for the last classifier whose window is no taller than inputSize,
    /// and returns null when none fits. Example: windows 24, 40, 64 with input 53 skip 64 and
    /// return 40.
    /// </summary>
    private static IMotionAnalyzer SelectClassifier(List<IMotionAnalyzer> classifiers, int inputSize)
    {
        int i;
        for (i = classifiers.Count - 1; i >= 0 && classifiers[i].WindowHeight > inputSize; i--)
        {
        }

        if (i < 0)
        {
            return null;
        }
        
        return classifiers[i];
    }

    /// <summary>
    /// New dimensions are the old ones divided by the rate, truncated, into a pooled buffer at 24
    /// bits per pixel using nearest-neighbour resizing. When the width stays the same, the source
    /// array is used as-is instead of being resized.
    /// </summary>
    private static ImageData Downscale(ImageData sourceImage, double downScaleRate)
    {
        byte[] data = sourceImage.Data;
        int width = sourceImage.Size.Width;
        int height = sourceImage.Size.Height;
        
        int newWidth = (int)(width / downScaleRate);
        int newHeight = (int)(height / downScaleRate);

        ResizeBuffer resizeBuffer = BufferPool.GetBuffer(newWidth, newHeight, 24);
        int stride = resizeBuffer.Stride;
        var buffer = resizeBuffer.Data;

        if (newWidth == width)
        {
            buffer = data;
        }
        else
        {
            ImageResizer.Resize(data, ref buffer, width, height, 3, sourceImage.Stride, newWidth, newHeight, ref stride, Gardalor.IppScaleQuality.ippNear);
        }

        return new ImageData
        {
            Data = buffer,
            Size = new Size(newWidth, newHeight),
            Stride = stride
        };
    }

    /// <summary>
    /// The one region collection and processor are reused for every call, so the returned processor
    /// holds only the latest image's features. Rectangle.Empty is passed as the region argument.
    /// </summary>
    public IFrameRegionProcessor ComputeFeatures(IMotionAnalyzer classificator, ImageData image)
    {
        regionCollection.Shift(image.Size.Width, image.Size.Height);
        regionProcessor.ProcessRegion(image.Data, image.Size.Width, image.Size.Height, image.Stride, regionCollection, Rectangle.Empty);
        classificator.Update(regionProcessor);
        return regionProcessor;
    }

    /// <summary>
    /// Only the region collection is disposed, and only when it is a DisposableClassifier.
    /// </summary>
    public void Dispose()
    {
        if (regionCollection is DisposableClassifier d)
        {
            d.Dispose();
        }
    }
}
