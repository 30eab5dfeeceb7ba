using System;
using Gardalor.Frames;

/// <summary>
/// Обертка реализовывающая задержку передачи кадров в соответствии с временем их создания
/// </summary>
public class FrameThrottle
{
    /// <summary>
    /// Delays frames so that the gaps between them follow their timestamps, divided by
    /// delay_coeffitient. For example, a coefficient of 2 plays back twice as fast.
    /// </summary>
    System.Nullable<DateTime> previous_frame_time;           // Метка времени последнего обработанного кадра (если не задано - начало потока)
    readonly double delay_coeffitient;      // Коэффитиент для преобразования разности меток времени в разность временных интервалов
    int previous_tick_count;    // Время последнего обработанного кадра (по системному таймеру)
    readonly FrameHandler callback;              // Колбэк

    /// <summary>
    /// Создает экземпляр <see cref="FrameThrottle"/>
    /// </summary>
    /// <param name="delay_coeff">Коэффициент задержки</param>
    /// <param name="callback">Колбэк для передачи кадров</param>
    public FrameThrottle(double delay_coeff, FrameHandler callback)
    {
        this.delay_coeffitient = delay_coeff;
        this.callback = callback;
    }

    /// <summary>
    /// Осуществляет задержку и возвращает его на обработку колбэку заданному в конструкторе
    /// </summary>
    /// <param name="frame">Буфер кадра</param>
    public void ProcessFrame(RawFrame frame)
    {
        // Обработка первого кадра
        if (previous_frame_time == null)
        {
            // The first frame only sets the reference point and is passed on without any delay.
            previous_frame_time = frame.TimeStamp;
            previous_tick_count = Environment.TickCount;
        }
        else
        {
            // Определяем эталонный интервал (на основе метки обработанного ранее кадра)
            double reference_time_ms = Math.Abs((frame.TimeStamp - previous_frame_time.Value).TotalMilliseconds) / delay_coeffitient;
            // Обновляем метку последнего обработанного кадра
            previous_frame_time = frame.TimeStamp;

            // Вычисляем текущий интервал (относительно времени обработки предыдущего кадра)
            int current_time_offset = Math.Abs(Environment.TickCount - previous_tick_count);

            // Выполняем задержку (если требуется)
            int delay_ms = (int)(reference_time_ms - current_time_offset);
            // Any single wait is capped at one second, so a jump in timestamps cannot stall the
            // stream. A negative delay means processing is already late, so no wait is added.
            if (delay_ms > 0)
            {
                if (delay_ms > 1000)
                    delay_ms = 1000;

                // The coefficient must not be zero. Otherwise reference_time_ms becomes infinite
                // and the cast to int gives an undefined value.
                ThreadHelper.SleepSafely(delay_ms);
            }

            // Фиксируем время обработки текущего кадра
            previous_tick_count = Environment.TickCount;
        }

        // Передаем кадр
        callback(frame);
    }

    /// <summary>
    /// Колбэк, вызываемый при приеме кадра
    /// </summary>
    /// <param name="frame">Кадр</param>
    public delegate void FrameHandler(RawFrame frame);
}

/// <summary>
/// Обертка реализовывающая задержку
/// </summary>
public class Throttler
{
    /// <summary>
    /// Makes calls to Throttle no more frequent than once every timeoutMilliseconds.
    /// </summary>
    readonly int timeoutMilliseconds;
    int previousTickCount;
    int currentTickCount;

    /// <summary>
    /// Создает экземпляр <see cref="Throttler"/>
    /// </summary>
    /// <param name="timeoutMilliseconds">Время задержки в миллисекундах</param>
    public Throttler(int timeoutMilliseconds)
    {
        this.timeoutMilliseconds = timeoutMilliseconds;
        previousTickCount = Environment.TickCount;
    }

    /// <summary>
    /// Осуществляет задержку
    /// </summary>
    public void Throttle()
    {
        currentTickCount = Environment.TickCount;


        // A negative difference occurs when Environment.TickCount wraps around. In that case no
        // sleep is done.
        var delaysMs = currentTickCount - previousTickCount;
        //Если прошдо уже достаточно времени с прошлого анализа - идем дальше
        if (delaysMs >= 0 && delaysMs < timeoutMilliseconds)
            ThreadHelper.SleepSafely(timeoutMilliseconds - delaysMs);
        
        // The time is read again after sleeping, so the next interval is measured from when the
        // call returned.
        previousTickCount = Environment.TickCount;
    }
}
