using System;

namespace Gardalor
{
	/// <summary>
	/// Named log that the server parts write to (the same members as IxviRo.Common.IMcLogger and
	/// as CalneTia's ConsoleLogger).
	/// </summary>
	public interface IMcLogger
	{
		string Name { get; }
		void LogInfo(string info);
		void LogError(string info);
		void LogException(Exception e, string info);
		void LogDebug(string info);
		void LogDebugException(Exception ex, string info);
		void LogInfoException(Exception ex, string info);
	}
}
