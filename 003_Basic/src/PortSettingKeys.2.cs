/// <summary>
/// CGI-константы
/// </summary>
public static class PortSettingKeys
{
	/// <summary>
	/// Имя порта для канала управления PTZ-камерой
	/// </summary>
	public const string PtzPortName = "PtzPortName";

	/// <summary>
	/// Комментарий для порта для канала управления PTZ-камерой
	/// </summary>
	public const string PtzPortComment = "PtzPortComment";

	/// <summary>
	/// Имя порта для видео-канала
	/// </summary>
	public const string RtspPortName = "RtspPortName";

	/// <summary>
	/// Комментарий для порта для видео-канала
	/// </summary>
	public const string RtspPortComment = "RtspPortComment";
}
