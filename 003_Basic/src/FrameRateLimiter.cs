using System;
using Gardalor.Frames;

/// <summary>
/// Контроллер синхронизации. Создан для просмотра видео потока с заданной скоростью.
/// Если надо смотреть архив со скоростью выше реальной это делается с помощью него, 
/// позволяя без проблем, как это было раньше, нахаливать consumer-ов. 
/// </summary>
public class FrameRateLimiter
{
  /// <summary>
  /// Пред. отметка времени
  /// </summary>
  private DateTime? _lastFrameAbsTimeStamp;
  /// <summary>
  /// Скорость просмотра (1 - реальная, 0.5 - в два раза медленнее) 0.01-100
  /// </summary>
  private readonly double _frameRate;
  /// <summary>
  /// Момент времени когда пришел последний кадр
  /// </summary>
  int _lastFrameArrivedTickCount;
  /// <summary>
  /// Делегат который вызывается когда необходимо исполнить определённые действия перед передачей кадра дальше по конвейеру
  /// </summary>
  /// <param name="frame"></param>
  public delegate void FrameHandler(RawFrame frame);

  /// <summary>
  /// Срабатывает перед передачей кадра дальше по конвейеру
  /// </summary>
  private readonly FrameHandler _beforePushingFrame;
  /// <summary>
  /// Конструктор
  /// </summary>
  /// <param name="frameRate"></param>
  /// <param name="beforePushingFrame"></param>
  public FrameRateLimiter(double frameRate, FrameHandler beforePushingFrame)
  {
    // The value is a playback speed, not frames per second: 2 plays twice as fast, 0.5 at half
    // speed.
    _frameRate = frameRate;
    _beforePushingFrame = beforePushingFrame;
  }

  /// <summary>
  /// суть метода: 
  /// -если это первый кадр, то запоминаем его отметку времени и момент прихода
  /// -если это новый кадр, то вычисляем разницу между кадрами с учётом скорости и время, прошедшее с прихода последнего кадра
  /// -если остался зазор, есть смысл поспать (не более секунды)
  /// </summary>
  /// <param name="frame"></param>
  public void ProcessFrame(RawFrame frame)
  {
    // The first frame is passed on without delay and only sets the reference points.
    if (_lastFrameAbsTimeStamp == null)
    {
      _lastFrameAbsTimeStamp = frame.TimeStamp;
      _lastFrameArrivedTickCount = Environment.TickCount;
    }
    else
    {
      // The stream-time gap is divided by the speed. Frames 40 ms apart at speed 2 should be 20 ms
      // apart in wall time. Abs tolerates timestamps that go backwards.
      var frameTimeStampInterval =
        Math.Abs((frame.TimeStamp - _lastFrameAbsTimeStamp.Value).TotalMilliseconds)
        / _frameRate;

      _lastFrameAbsTimeStamp = frame.TimeStamp;

      // Abs keeps the elapsed time non-negative when TickCount wraps to negative after about 24.9
      // days.
      var currTimeStampInterval = Math.Abs(Environment.TickCount - _lastFrameArrivedTickCount);

      // Time already spent since the last frame is subtracted. With the 20 ms target and 5 ms
      // elapsed, it sleeps 15 ms.
      var delayTimeToSleep = (int)(frameTimeStampInterval - currTimeStampInterval);

      if (delayTimeToSleep > 0)
      {
        // The cap of one second keeps a large timestamp gap from stalling playback.
        if (delayTimeToSleep > 1000)
          delayTimeToSleep = 1000;

        WorkerThread.SleepSafely(delayTimeToSleep);
      }
      // This is taken after the sleep but before the handler runs, so handler time counts toward
      // the next frame's interval.
      _lastFrameArrivedTickCount = Environment.TickCount;
    }

    // The handler runs synchronously on the caller's thread for every frame, the first one
    // included.
    _beforePushingFrame(frame);
  }
}
