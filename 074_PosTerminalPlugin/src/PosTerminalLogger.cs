using PosTerminalPlugin.Settings;
using Gardalor;

/// <summary>
/// Объединяет логгеры плагина PosTerminalPlugin. Экземплярные методы предваряют сообщения описанием настроек канала.
/// </summary>
internal class PosTerminalLogger
{
	/// <summary>
	/// Static and shared by every instance; Initialize must run before any logging call, or these
	/// are null.
	/// </summary>
	private static IMcLogger _regularLogger;
	private static IMcLogger _receiptsLogger;

	/// <summary>
	///	Описание настроек канала, которым предваряются лог-сообщения экземпляра.
	/// </summary>
	private readonly string _connectionInfo;

	/// <summary>
	/// На каждое соединение создавайте собственный экземпляр PosTerminalLogger и сохраняйте его, чтобы не создавать новый.
	/// </summary>
	public PosTerminalLogger(PosTerminalChannelSettings settings)
	{
		// The settings text is captured once, so later changes to the settings do not reach this
		// logger's messages.
		_connectionInfo = settings.ToString();
	}

	/// <summary>
	/// Получает логгеры плагина от менеджера логов.
	/// </summary>
	public static void Initialize(IMcLogMgr logMgr)
	{
		_regularLogger = logMgr.GetLogger("PosTerminalPlugin");
		_receiptsLogger = logMgr.GetLogger("PosTerminalPluginReceipts");
	}

	/// <summary>
	/// Записывает исключение с комментарием в основной лог плагина на уровне Info.
	/// </summary>
	public static void LogInfoException(System.Exception exception, string comment)
	{
		_regularLogger.LogInfoException(exception, comment);
	}

	/// <summary>
	/// Записывает сообщение об ошибке в основной лог плагина.
	/// </summary>
	public static void LogError(string error)
	{
		_regularLogger.LogError(error);
	}

	/// <summary>
	/// Записывает исключение в основной лог плагина, предваряя комментарий описанием настроек канала.
	/// </summary>
	public void LogException(System.Exception exception, string comment)
	{
		// The settings description goes on its own line above the comment.
		string message = _connectionInfo + "\n" + comment;
		LogInfoException(exception, message);
	}

	/// <summary>
	/// Записывает отладочное сообщение в лог чеков, предваряя его описанием настроек канала.
	/// </summary>
	public void LogReceiptDebug(string comment)
	{
		string message = _connectionInfo + '\n' + comment;

		_receiptsLogger.LogDebug(message);
	}
}
