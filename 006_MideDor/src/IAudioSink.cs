using Gardalor.Core;
using Gardalor.Frames.Sound;

/// <summary>
/// Интейфейс обратного вызова для аудиопотока
/// </summary>
internal interface IAudioSink
{
    /// <summary>
    /// Запустить воспроизведение
    /// </summary>
    void Start();

    /// <summary>
    /// Остановить воспроизведение
    /// </summary>
    void Stop();

    /// <summary>
    /// Приостановить воспроизведение
    /// </summary>
    void Pause();

    /// <summary>
    /// Возобновить воспроизведение
    /// </summary>
    void Resume();

    /// <summary>
    /// Сбросить накопленные данные
    /// </summary>
    void Flush();

    /// <summary>
    /// Сбросить состояние
    /// </summary>
    void Reset();

    /// <summary>
    /// Закрыть
    /// </summary>
    void Close();

    /// <summary>
    /// Принять данные для воспроизведения
    /// </summary>
    /// <param name="p0">Фрейм звукового потока</param>
    void HandleSoundFrame(RawSoundFrame p0);
}
