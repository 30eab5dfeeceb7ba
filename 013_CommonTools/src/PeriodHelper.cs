using System;
using CommonTools.ScheduledReports;

/// <summary>
///     Вспомогательный класс для периодов в настройках отчетов
/// </summary>
public static class PeriodHelper
{
    #region Периодичность запуска отчетов

    /// <summary>
    ///     Получает тип периодичности запуска отчетов
    /// </summary>
    /// <param name="periodLength">периодичность запуска отчетов</param>
    /// <returns>Тип периодичности запуска отчетов</returns>
    public static PeriodType GetPeriodType(TimeSpan periodLength)
    {
        long ticksPerDay = TimeSpan.FromDays(1).Ticks;
        if (periodLength.Ticks % ticksPerDay == 0)
            return PeriodType.Day;
        long ticksPerHour = TimeSpan.FromHours(1).Ticks;
        if (periodLength.Ticks % ticksPerHour == 0)
            return PeriodType.Hour;
        return PeriodType.Minute;
    }

    /// <summary>
    ///     Получает количество отчетных периодов в расчетном периоде
    /// </summary>
    /// <returns>Количество отчетных периодов в расчетном периоде</returns>
    public static uint GetPeriodCount(TimeSpan periodLength)
    {
        PeriodType periodType = GetPeriodType(periodLength);
        switch (periodType)
        {
            case PeriodType.Hour:
                return (uint)periodLength.TotalHours;
            case PeriodType.Day:
                return (uint)periodLength.TotalDays;
            default:
                return (uint)periodLength.TotalMinutes;
        }
    }

    /// <summary>
    ///     Получает TimeSpan по типу отчетного периода
    /// </summary>
    /// <param name="periodType">Тип отчетного период</param>
    public static TimeSpan GetPeriodLength(PeriodType periodType)
    {
        switch (periodType)
        {
            case PeriodType.Minute:
                return TimeSpan.FromMinutes(1);
            case PeriodType.Hour:
                return TimeSpan.FromHours(1);
            case PeriodType.Day:
                return TimeSpan.FromDays(1);
            default:
                throw new ArgumentOutOfRangeException(nameof(periodType), periodType, null);
        }
    }

    /// <summary>
    ///     Вычисление расчетного периода по его длине
    /// </summary>
    /// <param name="counts">Количество отчетных периодов в расчетном периоде</param>
    /// <param name="total">Отчетный период</param>
    /// <returns>Длина расчетного периода</returns>
    public static TimeSpan MultiplyPeriod(uint counts, TimeSpan total)
    {
        return TimeSpan.FromSeconds(total.TotalSeconds*counts);
    }

    #endregion
}
