using System;

/// <summary>
/// Класс для ожидания максимум N мс в случи, если функция выполняется быстрее.
/// Иногда можно встретить следующего вида код
/// int tc1 = Environment.TickCount
/// ожидаемое_событие()
/// int tc2 = Environment.TickCount
/// в этом случае ниже мы предлагаем делать так:
/// var dw = new Throttle(delayTime);
/// ожидаемое_событие()
/// dw.WaitIfNeeded();
/// </summary>
public class Throttle
{
	/// <summary>
	/// Таймаут
	/// </summary>
	readonly int _delay;
	/// <summary>
	/// Переменная для подсчёта тиков начала работы программы
	/// </summary>
	private int _startTickCount;
	/// <summary>
	/// Переменная для подсчёта тиков окончания работы программы
	/// </summary>
	private int _endTickCount;
	/// <summary>
	/// Конструктор
	/// </summary>
	/// <param name="delay">Таймаут</param>
	public Throttle(int delay)
	{
		// The first interval is measured from construction.
		_delay = delay;
		_startTickCount = Environment.TickCount;
	}
	/// <summary>
	/// После выполнения функции ловим начало отчёта времени (Так как тикается двадцать четыре дня надо учесть этот момент) 
	/// высчитывем время ожидания, если время ожидания меньше заданного таймаута, то ожидаем, 
	/// иначе считаем, это время ожидания не нужным
	/// </summary>
	public void WaitIfNeeded()
	{
		_endTickCount = Environment.TickCount;
		var delta = _endTickCount - _startTickCount;

		// A negative delta means TickCount wrapped, and the wait is skipped. For a delay of 100
		// where the work took 30 ms, it sleeps 70.
		if (delta >= 0 && delta < _delay)
		{
			WorkerThread.SleepSafely(_delay - delta);
		}

		// Restarting after the sleep makes repeated calls pace a loop to at most one pass per
		// delay.
		_startTickCount = Environment.TickCount;
	}
}
