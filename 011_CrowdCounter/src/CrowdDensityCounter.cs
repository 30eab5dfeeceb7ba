using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows;
using Gardalor;
using Gardalor.Analysis;
using CrowdCounter;
using CrowdCounter.Common;

/// <summary>
/// Простая модель — предполагаем равномерное распределение.
/// Счёт = число угловых точек в зонах движения с учётом перспективы, умноженное на калибровку.
/// </summary>
public class CrowdDensityCounter : CounterBase
{
    private const int StableIterationsLimit = 4;
    private const int MinPeopleCount = 5;
    private const double AllowedDeviation = 0.3;       // Отклонение 30%
    private const double GrowthFactor = 1.3;       // Увеличение порога 30%
    private const double UndefinedExponent = -1;      // Неинициализированное значение показателя степени

    private double normalizationFactor = 0;     // Коэффициент линейного нормирования
    private double calibrationFactor = 9.0;  // Начальный калибровочный множитель
    private double distanceExponent = UndefinedExponent;  // Показатель степени масштабного множителя
    private int stableIterations = 0;                // Учётчик автонастройки
    public CrowdDensityCounter()
    {
        isReady = false;
    }

    // Метод калибровки не используется
    public override void PrepareFrame(ImageData image, MotionMap motionMap, List<CrowdCounter.Common.DetectZoneDef> zones, PerspectiveModel mapper) { }

    /// <summary>
    /// Оценка числа людей в зоне
    /// </summary>
    public override int[] CountPeople(ImageData image, MotionMap motionMap, List<CrowdCounter.Common.DetectZoneDef> zones, PerspectiveModel mapper,
        CrowdCounterMode mode, CrowdCounterSettings settings)
    {
        int height = image.Size.Height;
        // Divisor for every zone count: the bottom row's weight, so a corner point on the bottom
        // row counts calibrationFactor / 1 before truncation.
        normalizationFactor = GetScaleFactor(height - 1, height, mapper); // Калибровка линейного нормирования

        // Result slots follow the order of zones; an empty zone list yields an empty array.
        int[] result = new int[zones.Count];    // Результат
        var rectangles = new List<System.Drawing.Rectangle>(zones.Count);
        foreach (var zone in zones)
        {
            System.Windows.Rect zoneRect = zone.Zone;
            System.Drawing.Rectangle pixelRect = ToPixelRect(zoneRect, image.Size);
            rectangles.Add(pixelRect);
        }

        var extractor = new CornerFeatureExtractor(image);
        for (int index = 0; index < rectangles.Count; index++)
        {
            System.Drawing.Rectangle rectangle = rectangles[index];

            int count = CountInZone(extractor, image.Size, rectangle, motionMap, mapper);
            result[index] = count;
        }
        return result;
    }

    public override int UpdateInterval
    {
        get
        {
            return 3;
        }
    }

    // Режим обучения
    public override void UpdateState(ImageData image, MotionMap motionMap, List<CrowdCounter.Common.DetectZoneDef> zones, PerspectiveModel mapper, int actualCount,
        CrowdCounterMode mode)
    {
        if (IsReady) return;
        if (actualCount < MinPeopleCount) return;          // Мало людей - статистика недостоверна

        distanceExponent = EstimateDistanceExponent(image, mapper);
        // Runs the counting with the current exponent and factor; settings is passed as null, so
        // CountPeople must not read it on this path.
        int[] estimates = CountPeople(image, motionMap, zones, mapper, CrowdCounterMode.DEBUG, null);
        int total = 0;      // Оценка суммарного количества
        foreach (int estimate in estimates) total += estimate;

        // With no corners counted the proportional step would divide by zero, so the factor is
        // grown by 30% instead and the stable run is left as is.
        if (total == 0)
        {
            calibrationFactor *= GrowthFactor;      // Экспоненциальное увеличение
        }
        else
        {
            double deviation = Math.Abs(actualCount - total);
            double relativeDeviation = deviation / actualCount;

            if (relativeDeviation < AllowedDeviation)
            {
                stableIterations++;
                // Readiness needs exactly four consecutive passes within 30% and only in DEBUG
                // mode; in other modes the counter keeps growing past the limit and never sets
                // isReady.
                if (stableIterations == StableIterationsLimit && mode == CrowdCounterMode.DEBUG) // Достигнут предел
                    isReady = true;  // Останов
            }
            else
            {
                stableIterations = 0;
                // Scales the factor by truth over estimate, e.g. actual 20 against an estimate of
                // 10 doubles it.
                calibrationFactor *= (double)actualCount / total;      // Пропорциональная поправка
            }
        }
    }

    // Оценка связи расстояния с концентрацией угловых точек
    private double EstimateDistanceExponent(ImageData image, PerspectiveModel mapper)
    {
        var extractor = new CornerFeatureExtractor(image);
        int height = image.Size.Height;
        // Strip width spans the full image width.
        int stripWidth = image.Size.Width;        // В пикселях
        // Берём нижнюю строку
        int bottomRow = height - 1;
        // The distance, truncated to whole metres, also becomes the strip height in pixels below.
        int bottomDistance = (int)mapper.ComputeLinearResponse(height, bottomRow, 0);    // Расстояние в метрах
        // На случай экзотических проекций
        if (bottomDistance <= 0) { return UndefinedExponent; }
        var bottomStrip = new Rectangle(0, bottomRow, stripWidth, bottomDistance);

        var points = extractor.FindCornerPoints(bottomStrip);
        int bottomCount = points.Count;
        // Берём середину кадра
        int middleRow = height / 2;
        int middleDistance = (int)mapper.ComputeLinearResponse(height, middleRow, 0); // Расстояние в метрах
        // На случай экзотических проекций
        if (middleDistance <= 0)  { return UndefinedExponent; }
        var middleStrip = new Rectangle(0, middleRow, stripWidth, middleDistance);
        points = extractor.FindCornerPoints(middleStrip);
        int middleCount = points.Count;

        // Equal counts give a log of 1 in the denominator and equal distances a zero numerator, so
        // both return the undefined marker instead.
        if (bottomCount == 0 || middleCount == 0 || bottomDistance == middleDistance || bottomCount == middleCount) return UndefinedExponent;      // Неинициализированное значение

        // Нормируем на реально наблюдаемое расстояние
        double bottomDensity, middleDensity;
        bool bottomIsCloser = bottomDistance < middleDistance;
        if (bottomIsCloser)
        {
            bottomDensity = bottomCount;                                // В далёкой зоне - плотность невысокая, больше помех
            middleDensity = middleCount;
        }
        else
        {
            bottomDensity = (double)bottomCount / bottomDistance;                    // В дальней зоне - нормировать, т.к. дальше тех же людей мы наблюдаем плотнее
            middleDensity = (double)middleCount / middleDistance;
        }
        // Example: 40 corners at 5 m and 10 at 45 m (bottom closer) give a density ratio of 4 and
        // a distance ratio of 5/45; the exponent is ln(1/9)/ln 4, about -1.58.
        double densityRatio = bottomDensity / middleDensity;
        double distanceRatio = (double)bottomDistance / middleDistance;
        // Счётчик = счётчик_для_5m * (v_5/v_45)^e
        // => e = ln(45/5)/ln(v_5/v_45)
        return Math.Log(distanceRatio) / Math.Log(densityRatio);
    }

    // Анализ маски движения
    private int CountInZone(CornerFeatureExtractor extractor, System.Drawing.Size imageSize, Rectangle zone,
        MotionMap motionMap, PerspectiveModel mapper)
    {
        int height = imageSize.Height;
        int width = imageSize.Width;
        List<int> points = extractor.FindCornerPoints(zone);
        double sum = 0;      // Накопление
        short[,] motionObjects = motionMap.motionObjectMap;
        // Integer ratio of image width to mask width; the same ratio is applied to rows, so the
        // mask is assumed to be scaled equally in both directions.
        int scale = width / motionMap.Width;          // Отношение размеров, для нормирования
        foreach (int point in points)
        {
            // Corner indices are flat row-major offsets into the full image, not into the zone.
            int y = point / width;
            int x = point % width;
            int maskY = y / scale;      // y индекс в маске
            int maskX = x / scale;      // x индекс в маске
            if (motionObjects[maskY, maskX] == 0) continue;       // Движения нет
            sum += GetScaleFactor(y, height, mapper);
        }

        // Truncation toward zero: a weighted sum worth 0.9 of a person reports 0.
        return (int)(calibrationFactor * sum / normalizationFactor);    // Линейное нормирование
    }

    // Масштабный множитель в зависимости от расстояния
    private double GetScaleFactor(double row, double height, PerspectiveModel mapper)
    {
        double distance = mapper.ComputeLinearResponse(height, row, 0);
        // Distances up to 1 m get weight 1, which also keeps Pow away from zero and negative
        // bases.
        if (distance <= 1) return 1;   // Начало координат
        // Before calibration the exponent is -1, so weights start as 1/distance.
        double factor = Math.Pow(distance, distanceExponent);
        return factor;
    }
}
