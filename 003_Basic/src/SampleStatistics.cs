// SampleStatistics as it stands in Basic/Deprecated/MacroscopSDK.cs (out of the build: its FeatureFlags/StreamKey repeat built classes); DelayMeasuringStream uses it.
using System;
using System.Collections.Generic;
using System.Linq;

/// <summary>
/// Счетчик пакетов, приходящих с сетевого потока (RtpPackets). Собирает статистику размеров пакетов за интервал.
/// </summary>
internal class SampleStatistics
{
    /// <summary>
    /// Отметка начала текущего интервала, по истечении которого отправляется сообщение о состоянии трафика.
    /// </summary>
    private int? lastTick;

    /// <summary>
    /// Средний размер пакета.
    /// </summary>
    public int Mean
    {
        get { return mean; }
        private set
        {
            mean = value;
        }
    }
    private int mean;

    /// <summary>
    /// Максимальный размер пакета.
    /// </summary>
    public int Maximum
    {
        get { return maximum; }
        private set
        {
            maximum = value;
        }
    }
    private int maximum;

    /// <summary>
    /// Минимально размер пакета.
    /// </summary>
    public int Minimum
    {
        get { return minimum; }
        private set
        {
            minimum = value;
        }
    }
    private int minimum;

    /// <summary>
    /// Среднее абсолютное отклонение размеров пакетов от среднего размера.
    /// </summary>
    public int MeanAbsDeviation
    {
        get { return meanAbsDeviation; }
        private set
        {
            meanAbsDeviation = value;
        }
    }
    private int meanAbsDeviation;


    /// <summary>
    /// Общее количество полученных пакетов за время между вызовами сообщений.
    /// </summary>
    public int SampleCount
    {
        get { return sampleCount; }
        private set
        {
            sampleCount = value;
        }
    }
    private int sampleCount;

    /// <summary>
    /// Количество пакетов, размер которых превышает 90% от максимального размера.
    /// </summary>
    public int AboveThresholdCount
    {
        get { return aboveThresholdCount; }
        private set
        {
            aboveThresholdCount = value;
        }
    }
    private int aboveThresholdCount;

    /// <summary>
    /// Отношение кол-ва пакетов с аномально большим размером (см <see cref="AboveThresholdCount"/>)
    /// к времени прошедшем между вызовами событий. (пакет/секунда)
    /// </summary>
    public int PerSecondRate
    {
        get { return perSecondRate; }
        private set
        {
            perSecondRate = value;
        }
    }
    private int perSecondRate;

    /// <summary>
    /// Интервал между оповещениями о состоянии трафика RTP потока.(Задается при создании объекта)
    /// </summary>
    public int WindowMs { get { return intervalMs; } }

    /// <summary>
    /// Интервал между оповещениями о состоянии трафика RTP потока.
    /// </summary>
    private readonly int intervalMs;

    /// <summary>
    /// Здесь будут храниться размеры пакетов.
    /// </summary>
    private readonly List<double> totalPackageSizes = new List<double>();

    /// <summary>
    /// Конструктор класса, получает интервал между оповещениями о состоянии трафика RTP потока.
    /// </summary>
    /// <param name="intervalMs">Интервал между сообщениями.</param>
    public SampleStatistics(int intervalMs = 5000)
    {
        this.intervalMs = intervalMs;
    }

    /// <summary>
    /// Добавляем новый пакет (точнее, его размер)
    /// </summary>
    /// <param name="packageSize">Размер пакета.</param>
    public void AddSample(double packageSize)
    {
        // The sample is stored before the interval check, so the sample that closes an interval is
        // counted in that interval. This also means the list is never empty when the statistics
        // are computed.
        totalPackageSizes.Add(packageSize);

        // Если интервал истек, подводим итоги и начинаем новый интервал.
        if (TickTimeout.ExpireAndRestart(ref lastTick, intervalMs, false))
        {
            UpdateStatistics();
        }
    }

    /// <summary>
    /// Получить текущее состояние трафика потока.
    /// </summary>
    private void UpdateStatistics()
    {
        // Забираем состояние трафика 
        SampleCount = totalPackageSizes.Count;
        // Mean must be set before MeanAbsDeviation, because AbsOfDeltaWithMiddleValue reads Mean.
        // For sizes 100, 200 and 300, the mean is 200 and the deviation is (100 + 0 + 100) / 3 =
        // 66 after truncation.
        Mean = (int)totalPackageSizes.Average();
        Maximum = (int)totalPackageSizes.Max();
        Minimum = (int)totalPackageSizes.Min();
        MeanAbsDeviation = (int)totalPackageSizes.Select(AbsOfDeltaWithMiddleValue).Average();
        // The threshold is 90% of the truncated maximum. With a maximum of 300, it is 270, so in
        // the example above only 300 counts and AboveThresholdCount is 1.
        var threshold = Maximum * 0.9;
        AboveThresholdCount = totalPackageSizes.Count(size => size > threshold);
        // This uses integer division on both steps. With the default 5000 ms, the divisor is 5, so
        // 1 packet gives 0 per second and 12 packets give 2.
        PerSecondRate = AboveThresholdCount / (intervalMs / 1000);

        // The list is cleared after all values are computed, so each interval starts from an empty
        // list. The values published through the properties stay unchanged until the next interval
        // ends.
        totalPackageSizes.Clear();

        // The event is raised on the thread that called AddSample, after the properties have been
        // updated.
        OnStatisticsUpdated();
    }

    /// <summary>
    /// Событие, возникающее при обновлении трафика RTP потока.
    /// </summary>
    public event EventHandler StatisticsUpdated;

    /// <summary>
    /// Вызывает событие <see cref="StatisticsUpdated"/>.
    /// </summary>
    protected virtual void OnStatisticsUpdated()
    {
        // The delegate is copied to a local before the null check, so a handler removed between
        // the check and the call cannot cause a null invocation.
        EventHandler handler = StatisticsUpdated;
        if (handler != null)
        {
            handler(this, EventArgs.Empty);
        }
    }

    /// <summary>
    /// Возвращает модуль отклонения размера пакета от среднего размера.
    /// </summary>
    /// <param name="anyNumber">Размер пакета.</param>
    /// <returns>Модуль отклонения.</returns>
    private double AbsOfDeltaWithMiddleValue(double anyNumber)
    {
        // This reads the truncated integer Mean, not the exact average.
        return Math.Abs(anyNumber - Mean);
    }
}
