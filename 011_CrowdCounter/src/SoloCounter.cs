using System.Collections.Generic;
using System.Drawing;
using System.Windows;
using Gardalor;
using Gardalor.Analysis;
using CrowdCounter;
using CrowdCounter.Common;

/// <summary>
/// Простейшая модель — детекция пятен.
/// </summary>
public class SoloCounter : CounterBase
{
    private bool isCalibrated = false;        // Калибровалась ли модель
    private readonly DensityEstimator estimator;    // Детектор пятен
    public SoloCounter(string modelPath)
    {
        var settings = new EstimatorSettings();  // Параметры
        estimator = new DensityEstimator();
        estimator.Initialize(new EstimatorOptions(settings) { IsOneSided = false }, modelPath);
        isReady = false;
    }

    /// <summary>
    /// Калибровочный метод
    /// </summary>
    public override void PrepareFrame(ImageData image, MotionMap motionMap, List<DetectZoneDef> zones, PerspectiveModel mapper)
    {
        // Set even when nothing was detected, so UpdateInterval switches to its long period after
        // the first call.
        isCalibrated = true;
        if (!estimator.HasDetections()) return;       // Ничего не задетектил

        // Нормализующий множитель - чтобы проверять 1 блик детектором стоит ли 1 человек
        double expectedSize = ScaleEstimator.EstimateSize(
            image.Size.Height/2, estimator.GetBlobSize(), image.Size.Height, mapper, estimator.GetSigma());

        // В случае отсутствия людей не покрыетя эспекта (например, тени машин)
        double threshold = estimator.GetBlobSize() * 0.9;       // Ниже 0.9 от расчётного значения
        // Ready only when 90% of the blob size does not exceed the size expected at mid-frame.
        if (threshold <= expectedSize) isReady = true;
    }

    /// <summary>
    /// Оценка числа людей в зоне
    /// </summary>
    public override int[] CountPeople(ImageData image, MotionMap motionMap, List<DetectZoneDef> zones, PerspectiveModel mapper,
        CrowdCounterMode mode, CrowdCounterSettings settings)
    {
        int[] result = new int[zones.Count];    // Результат
        for (int index = 0; index < zones.Count; index++)
        {
            System.Windows.Rect zoneRect = zones[index].Zone;
            System.Drawing.Rectangle pixelRect = ToPixelRect(zoneRect, image.Size);
            int count = CountInZone(image, pixelRect, mapper);
            result[index] = count;
        }
        return result;
    }

    // "Непрерывная"
    public override int UpdateInterval
    {
        get
        {
            // Update every frame until PrepareFrame has run once, then only every 100500 frames.
            return isCalibrated ? 100500 : 1;
        }
    }

    // У модели нет настроек
    public override void UpdateState(ImageData image, MotionMap motionMap, List<DetectZoneDef> zones, PerspectiveModel mapper, int actualCount, 
        CrowdCounterMode mode) {}

    /// <summary>
    /// Подсчёт пятен детектором в зоне
    /// </summary>
    private int CountInZone(ImageData image, System.Drawing.Rectangle zone, PerspectiveModel mapper)
    {
        // The +1 keeps the blob size at least 1 after truncation.
        int blobSize = (int)(estimator.GetBlobSize() * 0.9) + 1;       // 0.9 от расчетного значения блика
        int searchRadius = blobSize * 10;        // Половина окна поиска - 10 диаметров
        var areas = new List<Rectangle>() { zone };
        // Only this zone is searched; 5 is passed to the detector unchanged.
        List<DensityCluster> clusters = estimator.DetectClusters(image, blobSize, searchRadius, areas, 5, mapper);
        // Overlapping clusters are merged so one person is not counted twice.
        clusters = ClusterMerger.Merge(clusters);
        return clusters.Count;
    }
}
