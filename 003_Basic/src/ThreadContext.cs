using System.Threading;

/// <summary>
/// Объект переноса информации об операции Чтения-Записи
/// </summary>
public class ThreadContext
{
  /// <summary>
  /// Объект для передачи сигнала отмены
  /// </summary>
  public readonly CancellationToken Token;
  /// <summary>
  /// объект для передачи любой информации
  /// </summary>
  public readonly object State;
  /// <summary>
  /// Конструктор
  /// </summary>
  /// <param name="suspender"></param>
  public ThreadContext(CancellationToken suspender)
  {
    // State is left null with this constructor.
    Token = suspender;
  }

  /// <summary>
  /// Конструктор
  /// </summary>
  /// <param name="suspender"></param>
  /// <param name="context"></param>
  public ThreadContext(CancellationToken suspender, object context)
	{
    Token = suspender;
		State = context;
	}
	
  /// <summary>
  /// Возвращает признак того что операцию следует продолжить
  /// </summary>
  public bool IsActive
  {
    // Workers should poll this and return once cancellation is requested.
    get { return !Token.IsCancellationRequested; }
  }
}
