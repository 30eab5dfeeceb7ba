/*
 * Turns the motion objects of a motion map into detected objects. Initialize must run first, since
 * ClassifyFrame uses the tracker and settings it stores. Each object's rectangle is clamped to the
 * map, classified by the tracker and kept only if it passes a height check. The kept rectangles
 * are then scaled from map size to the frame's size.
 */
using Gardalor;
using Gardalor.Analysis;
using System.Collections.Generic;
using System;
using System.Drawing;

// ReSharper disable once CheckNamespace
class PreciseMotionDetector : IDisposable, IHumanClassifier
{
    private GaussianMixtureTracker _tracker;
    private CascadeSettings _settings;

    const double DpiFactor = 1.8;
    const double ErrorProb = 0.001;

    public virtual void Initialize(CascadeSettings settings)
    {
        this._settings = settings;
        // Until this runs, _tracker and _settings are null and ClassifyFrame cannot work.
        _tracker = new GaussianMixtureTracker(10, 4, _settings.CameraPositions);
    }

    /// <summary>
    /// Анализ одиночного изображения.
    /// </summary>
    public virtual List<DetectedObjectBase> ClassifyFrame(ImageData frame, MotionMap motionMap, out ImageData outputFrame)
    {
        List<DetectedObjectBase> result = new List<DetectedObjectBase>();

        int objectCount;
        {
            objectCount = motionMap.motionObjects.Count;
            for (int i = 0; i < objectCount; i++)
            {
                System.Windows.Rect bounds = motionMap.motionObjects[i].GetRect();
                // Clamping keeps the box inside the map. For example, on a 640-wide map a box from
                // -5 to 700 becomes 0 to 639, so its width, right - left + 1, is 640.
                int left = Math.Max((int)bounds.Left, 0);
                int top = Math.Max((int)bounds.Top, 0);
                int right = Math.Min((int)bounds.Right, motionMap.Width - 1);
                int bottom = Math.Min((int)bounds.Bottom, motionMap.Height - 1);
                int tempRes = _tracker.ClassifyObject(motionMap.motionObjects[i], new Size(motionMap.Width, motionMap.Height), _settings);
                // A result of -1 means the tracker rejected the object, so it is skipped.
                if (tempRes != -1)
                {
                    DetectedObjectBase detected = ClassTable.InvokeFactory(left, top, right - left + 1, bottom - top + 1, 1, tempRes, ErrorProb);
                    detected.IsMarked = true;
                    // Objects whose height fails this check are dropped after marking.
                    if (GeometryChecks.IsHeightConsistent(detected.Y, detected.Height, 1, motionMap.Height, _settings.IntegralImageSource, DpiFactor))
                    {
                        result.Add(detected);
                    }
                }
            }
        }
        // перемасштабирование если необходимо
        double resizeK;
        outputFrame = frame;
        // Width alone sets the factor, and it is applied to both axes. For example, a 1280-wide
        // frame over a 640-wide map gives 2, and (int) truncates each scaled value.
        resizeK = ((double)((ImageDataBase<byte>)outputFrame).Size.Width / motionMap.Width);
        if (resizeK != 1)
        {
            foreach (DetectedObjectBase scaled in result)
            {
                Rectangle data = scaled.Bounds;
                scaled.Bounds = new Rectangle((int)(data.Left * resizeK),
                                  (int)(data.Top * resizeK),
                                  (int)(data.Width * resizeK),
                                  (int)(data.Height * resizeK));
            }
        }
        return result;
    }

    public void Dispose()
    {
        // do nothing
    }
}
