using System;

/// <summary>
/// Хелпер для единообразной проверки того, что с определенного события
/// прошло заданное количество миллисекунд.
/// </summary>
public static class TimeoutChecks
{
	/// <summary>
	/// Возвращает true, если с момента maxEventTickCount прошло больше timeoutMs мс
	/// или счетчик TickCount перешел через ноль.
	/// </summary>
	public static bool IsTimedOut(int maxEventTickCount, double timeoutMs)
	{
		// Integer subtraction wraps, so the result stays correct across the sign flip of
		// TickCount. A negative value means the stored tick is ahead of the current one.
		int elapsedTC = Environment.TickCount - maxEventTickCount;
		return (elapsedTC > timeoutMs) || (elapsedTC < 0);
	}
	/// <summary>
	/// Возвращает true, если разница curTime - maxEventTime больше timeoutMs мс
	/// или (при checkNegative) отрицательна.
	/// </summary>
	public static bool IsTimedOut(DateTime maxEventTime, DateTime curTime, double timeoutMs, bool checkNegative = true)
	{
		// The order is current minus event time. This is positive only when curTime is later
		// than maxEventTime.
		var ms = (curTime - maxEventTime).TotalMilliseconds;
		return ms > timeoutMs || (checkNegative && ms < 0);
	}
	/// <summary>
	/// Возвращает true, если с момента lastTickCountRef прошло не меньше millisecondsPeriod мс
	/// или счетчик TickCount перешел через ноль; в этом случае записывает в lastTickCountRef
	/// текущее значение TickCount.
	/// </summary>
	public static bool RestartIfElapsed(ref int lastTickCountRef, double millisecondsPeriod)
	{
		int curTickCount = Environment.TickCount;
		int elapsedTime = curTickCount - lastTickCountRef;
		// Uses >= where IsTimedOut uses >. With a period of 100, exactly 100 ms restarts here, but
		// it would not count as a timeout there.
		bool ret = elapsedTime >= millisecondsPeriod || elapsedTime < 0;
		if (ret)
			lastTickCountRef = curTickCount;
		return ret;
	}
}
