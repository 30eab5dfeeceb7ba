using Gardalor;

/// <summary>
/// Внутренние настройки 
/// </summary>
class DecodingDefaults
{
	/// <summary>
	/// Продолжительность генерации двойных универсальных кадров для входного потока с большим непрерывным FPS
	/// </summary>
	public const int DefaultTimeoutMs = 10000;

	/// <summary>
	/// Number of retries allowed.
	/// </summary>
	public const int MaxRetryCount = 3;

	/// <summary>
	/// Queue depth, in frames.
	/// </summary>
	public const int QueueDepth = 6;

	/// <summary>
	/// Минимальный уровень размытия картинки, если он установлен
	/// </summary>
	public const int DefaultQuality = 70;

	/// <summary>
	/// Уровень качества нормальный
	/// </summary>
	public const double LowWaterMarkRatio = 0.7;

	/// <summary>
	/// Уровень качества лучше 
	/// </summary>
	public const double HighWaterMarkRatio = 0.9;

	/// <summary>
	/// Разрешение окна вывода, начиная с которого требуем наличия 4х деccкейлеров на видеокарте
	/// </summary>
	public static readonly FrameSize DefaultResolution
		= new FrameSize(800, 600);
}
