// ReSharper disable once CheckNamespace
public class PixelScaler
{
    // предел дальности
    private const double MaxDistance = 45;
    // максимальный коэффициент
    private const double MaxPxToVirtLength = 18;
    // минимальный коэффициент
    private const double MinPxToVirtLength = 12;
    // порог дистанции
    private const double MarkerScaleFactor = 250;

    /// <summary>
    ///     Находимся-ли за гранью погрешности геодезии
    /// </summary>
    /// <param name="distance">Дистанция</param>
    /// <returns>Находимся-ли за гранью погрешности геодезии</returns>
    public bool IsAboveThreshold(double distance)
    {
        return distance > MarkerScaleFactor;
    }

    /// <summary>
    /// Рассчитывает коэффициент для расчета радиусов маркеров ОКХ и секторов
    /// проверки: не выходим за границы диапазона коэффициента масштабирования
    /// </summary>
    /// <param name="distance">Дистанция</param>
    /// <returns>Расчитанный коэффициент</returns>
    public double ClampScaled(double distance)
    {
        double koef = distance / MaxDistance;

        if (koef > MaxPxToVirtLength)
            return MaxPxToVirtLength;
        if (koef < MinPxToVirtLength)
            return MinPxToVirtLength;

        return koef;
    }

    /// <summary>
    /// Расчет диаметра маркера-геопозиции
    /// </summary>
    /// <param name="distanceKoef">Коэффициент изменения длины</param>
    /// <returns>Диаметр маркера</returns>
    public double ToRatio(double distanceKoef)
    {
        return distanceKoef / 25;
    }
}
