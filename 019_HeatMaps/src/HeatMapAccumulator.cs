/*
 * Keeps two per-cell motion maps from motion frames and decides when sampling, preview, dump and
 * background actions are due. Accumulate sizes both maps from the first motion map, then blends
 * each frame into an exponentially decaying map and adds to per-cell hit counters. The decaying
 * map feeds the preview image and PNG frames. The counters are scaled to bytes by GetDbDump and
 * are then zeroed on the next Accumulate. Each timing check compares a caller-supplied timestamp
 * with its own last-action time, and the background checks share one such time.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using Gardalor.Analysis;
using HeatMaps.Logic;

public class HeatMapAccumulator
{
    /// <summary>
    /// Weight kept from the previous value at each sample; the remaining 0.01 comes from the
    /// current frame, so a cell stays in the range 0 to 1.
    /// </summary>
    private const double DecayFactor = 0.99;
    /// <summary>
    /// Set only by InitializeFields, so both maps keep the size of the first motion map that is
    /// accumulated.
    /// </summary>
    private bool isInitialized;
    /// <summary>
    /// Starts true and is set again by GetDbDump, so the counters are zeroed lazily at the start of
    /// the next UpdateCounters rather than at dump time.
    /// </summary>
    private bool needsReset;
    private int frameIndex;
    private MotionActivity<double> decayingActivity;
    private MotionActivity<int> countedActivity;
    private readonly IHeatMapBitmapFactory bitmapFactory;
    private DateTime lastSampleTime;
    private DateTime lastDumpTime;
    private DateTime lastPreviewTime;
    private DateTime lastBackgroundTime;
    /// <summary>
    /// Fraction of moving cells that separates a still scene from a moving one in the background
    /// checks.
    /// </summary>
    private const double MotionAreaThreshold = 0.01;
    private readonly TimeSpan dumpPeriod = TimeSpan.FromMinutes(15.0);
    private readonly TimeSpan samplePeriod = TimeSpan.FromSeconds(0.04);
    private readonly TimeSpan backgroundPeriod = TimeSpan.FromHours(6.0);
    private readonly TimeSpan previewPeriod = TimeSpan.FromMilliseconds(500.0);

    public HeatMapAccumulator()
    {
        this.isInitialized = false;
        this.frameIndex = 0;

        List<Color> heatMapColors = new List<Color>()
        {
            Color.Blue,
            Color.Green,
            Color.Yellow,
            Color.Red
        };
        this.bitmapFactory = new HeatMapBitmapFactory(heatMapColors, Scale.Linear);
        this.lastSampleTime = DateTime.UtcNow;
        this.lastDumpTime = DateTime.UtcNow;
        this.lastPreviewTime = DateTime.UtcNow;
        // Backdates the last background time by 6 hours minus 0.01 hours, so the first background
        // check can succeed about 36 seconds after construction instead of after 6 hours.
        double timeSpanHours = this.backgroundPeriod.TotalHours;
        this.lastBackgroundTime =
            DateTime.UtcNow.AddHours(-timeSpanHours + 0.01);
        this.needsReset = true;
    }

    private void InitializeFields(MotionMap motionMap)
    {
        int width = motionMap.Width;
        int height = motionMap.Height;
        this.decayingActivity = new MotionActivity<double>()
        {
            Width = width,
            Height = height,
            Field = new double[width * height]
        };

        this.countedActivity = new MotionActivity<int>()
        {
            Width = width,
            Height = height,
            Field = new int[width * height]
        };

        this.isInitialized = true;
    }

    public void Accumulate(MotionMap motionMap)
    {
        if (!this.isInitialized)
            this.InitializeFields(motionMap);

        this.UpdateDecayingMap(motionMap);
        this.UpdateCounters(motionMap);
    }

    /// <summary>
    /// Frames whose size differs from the stored map are ignored rather than resized.
    /// </summary>
    private void UpdateDecayingMap(MotionMap motionMap)
    {
        if (motionMap.Height != this.decayingActivity.Height ||
            motionMap.Width != this.decayingActivity.Width)
        {
            return;
        }
        for (int rowIndex = 0; rowIndex < this.decayingActivity.Height; rowIndex++)
        {
            for (int columnIndex = 0; columnIndex < this.decayingActivity.Width; columnIndex++)
            {
                // Any nonzero cell in the two-dimensional row/column map counts as full motion,
                // whatever its value.
                double priorityMotionPoints = motionMap.motionObjectMap[rowIndex, columnIndex] != 0 ? 1.0 : 0.0;
                // Field is flat and row-major: width times row plus column. With constant motion
                // from zero, a cell reaches 1 − 0.99^n after n samples, which is about 0.63 after
                // 100 samples.
                this.decayingActivity.Field[this.decayingActivity.Width * rowIndex + columnIndex] =
                    DecayFactor * this.decayingActivity.Field[
                        this.decayingActivity.Width * rowIndex + columnIndex] +
                    (1.0 - DecayFactor) * priorityMotionPoints;
            }
        }
    }

    /// <summary>
    /// The reset must run before counting so that the first frame after a dump is included in the
    /// new period.
    /// </summary>
    private void UpdateCounters(MotionMap motionMap)
    {
        if (this.needsReset)
        {
            this.ResetCounters();
        }
        this.CountMotion(motionMap);
    }

    private void ResetCounters()
    {
        for (int rowIndex = 0; rowIndex < this.countedActivity.Height; rowIndex++)
        {
            for (int columnIndex = 0; columnIndex < this.countedActivity.Width; columnIndex++)
            {
                this.countedActivity.Field[this.countedActivity.Width * rowIndex + columnIndex] = 0;
            }
        }
        this.needsReset = false;
    }

    /// <summary>
    /// Counts only frames with the same size as the counters, so each cell holds the number of
    /// sampled frames in which it moved since the last reset.
    /// </summary>
    private void CountMotion(MotionMap motionMap)
    {
        if (motionMap.Height != this.countedActivity.Height ||
            motionMap.Width != this.countedActivity.Width)
        {
            return;
        }

        for (int rowIndex = 0; rowIndex < this.countedActivity.Height; rowIndex++)
        {
            for (int columnIndex = 0; columnIndex < this.countedActivity.Width; columnIndex++)
            {
                if (motionMap.motionObjectMap[rowIndex, columnIndex] != 0)
                {
                    this.countedActivity.Field[this.countedActivity.Width * rowIndex + columnIndex]++;
                }
            }
        }
    }

    /// <summary>
    /// Moves the dump time forward and requests a reset even when normalization returns null, so
    /// that period's counts are discarded either way.
    /// </summary>
    public MotionActivity<byte> GetDbDump(DateTime dbDumpTime)
    {
        var result = this.NormalizeCounters();
        this.lastDumpTime = dbDumpTime;
        this.needsReset = true;
        return result;
    }

    /// <summary>
    /// Min-max scales the counts to 0..255 using integer arithmetic. For example, with min 2, max
    /// 12 and a cell count of 7, the result is 255·5/10 = 127. Returns null when nothing has been
    /// accumulated or when every cell has the same count.
    /// </summary>
    private MotionActivity<byte> NormalizeCounters()
    {
        if (this.countedActivity == null)
            return null;

        int maxValue = this.countedActivity.Field.Max<int>();
        int minValue = this.countedActivity.Field.Min<int>();
        int range = maxValue - minValue;
        if (range < 1)
            return null;

        int width = this.countedActivity.Width;
        int height = this.countedActivity.Height;
        byte[] field = new byte[width * height];
        for (int rowIndex = 0; rowIndex < height; rowIndex++)
        {
            for (int clumnIndex = 0; clumnIndex < width; clumnIndex++)
            {
                field[rowIndex * width + clumnIndex] =
                    (byte)(255 * (this.countedActivity.Field[rowIndex * width + clumnIndex] - minValue) / range);
            }
        }

        return new MotionActivity<byte>()
        {
            Field = field,
            Height = height,
            Width = width
        };
    }

    private bool IsElapsed(DateTime currentTimestamp, DateTime actionTimestamp, TimeSpan period)
    {
        // Strictly greater, so a timestamp exactly one period later is not yet due.
        return currentTimestamp - actionTimestamp > period;
    }

    /// <summary>
    /// Returns a new JPEG stream that the caller must dispose, or null if nothing has been
    /// accumulated or rendering yields no image. Save leaves the stream's position after the
    /// written data.
    /// </summary>
    public MemoryStream GetPreviewImage()
    {
        if (decayingActivity == null)
        {
            return null;
        }
        using (var imagemap = this.bitmapFactory.RenderHeatMap(decayingActivity, 0.4))
        {
            if (imagemap == null)
                return null;

            var heatMapImgStream = new MemoryStream();
            imagemap.Save(heatMapImgStream, ImageFormat.Jpeg);
            return heatMapImgStream;
        }
    }

    /// <summary>
    /// Updates the sample time only on success, so frames closer together than the period are
    /// rejected until one arrives more than 40 ms after the last accepted one.
    /// </summary>
    public bool TryTickSample(DateTime currentImageTimestamp)
    {
        if (!this.IsElapsed(currentImageTimestamp, this.lastSampleTime, this.samplePeriod))
        {
            return false;
        }
        else
        {
            this.lastSampleTime = currentImageTimestamp;
            return true;
        }
    }

    /// <summary>
    /// Unlike the preview check, this does not move its timestamp; only GetDbDump does.
    /// </summary>
    public bool IsDumpDue(DateTime currentTimestamp)
    {
        return this.IsElapsed(
            currentTimestamp, this.lastDumpTime, this.dumpPeriod);
    }

    /// <summary>
    /// Succeeds only when the period has elapsed, a background image exists and at least 1% of
    /// cells are moving. A null motion map gives area 0, so it fails here.
    /// </summary>
    public bool TryUpdateBackground(MotionMap motionMap, BackgroundImage bckgImg, DateTime currentTimestamp)
    {
        if (!this.IsElapsed(currentTimestamp, this.lastBackgroundTime, this.backgroundPeriod))
        {
            return false;
        }
        if (bckgImg == null || bckgImg.Background == null)
        {
            return false;
        }
        if (this.GetMotionArea(motionMap) < MotionAreaThreshold)
        {
            return false;
        }
        this.lastBackgroundTime = currentTimestamp;
        return true;
    }

    /// <summary>
    /// Shares lastBackgroundTime with TryUpdateBackground, so whichever of the two succeeds first
    /// restarts the 6-hour wait for both. A null motion map counts as still.
    /// </summary>
    public bool TryMarkStill(MotionMap motionMap, DateTime currentTimestamp)
    {
        if (!this.IsElapsed(currentTimestamp, this.lastBackgroundTime, this.backgroundPeriod))
        {
            return false;
        }
        if (this.GetMotionArea(motionMap) > MotionAreaThreshold)
        {
            return false;
        }
        this.lastBackgroundTime = currentTimestamp;
        return true;
    }

    /// <summary>
    /// Checking also claims the slot: a true result moves lastPreviewTime, so a second call with
    /// the same timestamp returns false.
    /// </summary>
    public bool IsPreviewDue(DateTime timestamp)
    {
        if (!this.IsElapsed(
                                          timestamp, this.lastPreviewTime, this.previewPeriod))
        {
            return false;
        }
        this.lastPreviewTime = timestamp;
        return true;
    }

    /// <summary>
    /// Returns the fraction of cells with a nonzero value, or 0 for a null map.
    /// </summary>
    private double GetMotionArea(MotionMap motionMap)
    {
        if (motionMap == null)
        {
            return 0.0;
        }
        int movingCells = 0;
        for (int i = 0; i < motionMap.Height; i++)
        {
            for (int j = 0; j < motionMap.Width; j++)
            {
                if (motionMap.motionObjectMap[i, j] != 0)
                {
                    movingCells++;
                }
            }
        }
        double motionObjectsArea = (double)movingCells / (double)(motionMap.Height * motionMap.Width);
        return motionObjectsArea;
    }

    /// <summary>
    /// Requires a prior Accumulate, since it reads decayingActivity. Draws each cell as one red
    /// pixel scaled to the map's maximum.
    /// </summary>
    public void SavePngFrame()
    {
        using (Bitmap bitmap = new Bitmap(this.decayingActivity.Width, this.decayingActivity.Height))
        using (Graphics g = Graphics.FromImage(bitmap))
        {
            // If every value is zero every cell is drawn black.
            double maxValue = this.decayingActivity.Field.Max();
            for (int i = 0; i < this.decayingActivity.Height; i++)
            {
                for (int j = 0; j < this.decayingActivity.Width; j++)
                {
                    byte red = maxValue > 0.0
                        ? (byte)(255.0 * this.decayingActivity.Field[i * this.decayingActivity.Width + j] / maxValue)
                        : (byte)0;
                    Color color = Color.FromArgb(255, (int)red, 0, 0);
                    using (SolidBrush brush = new SolidBrush(color))
                    {
                        g.FillRectangle(brush, j, i, 1, 1);
                    }
                }
            }
            // The file name holds frameIndex as four digits followed by "f.png", and the index
            // advances after each save.
            bitmap.Save(string.Format("D:\\HeatMaps\\Results\\{0:D4}f.png", this.frameIndex), ImageFormat.Png);
        }
        this.frameIndex++;
    }
}
