/// <summary>
/// параметры загруженности двигателя видеокарты.
/// </summary>
public struct LoadSnapshot
{
    /// <summary>
    /// The constructor parameter names do not match the fields: encodingCount fills MaxChannels and
    /// busyCount fills PendingCount.
    /// </summary>
    public LoadSnapshot(int decodingCount, int encodingCount, int busyCount, double delayMs)
    {
        ActiveChannels = decodingCount;
        MaxChannels = encodingCount;
        PendingCount = busyCount;
        DelayMs = delayMs;
    }

    /// <summary>
    /// Количество каналов потокового декодирования видео Gpu.
    /// </summary>
    public int ActiveChannels;

    /// <summary>
    /// Количество каналов потокового кодирования видео Gpu.
    /// </summary>
    public int MaxChannels;

    /// <summary>
    /// Количество задач, занимающих двигатель Gpu, в настоящий момент.
    /// </summary>
    public int PendingCount;

    /// <summary>
    /// Время в миллисекундах.
    /// </summary>
    public double DelayMs;
}
