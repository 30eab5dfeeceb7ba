using System;
using System.Threading;

/// <summary>
/// Класс призван создавать поток и реализовывать неограниченное выполнение метода переданного через конструктор
/// </summary>
public class WorkerThread
{
  /// <summary>
  /// Управляет переиодами сна потока
  /// </summary>
  private readonly CancellationTokenSource _workerCancellationTokenSource = new CancellationTokenSource();
  /// <summary>
  /// Имя потока
  /// </summary>
  private readonly string _threadName;
  /// <summary>
  /// Поток
  /// </summary>
  private Thread _thread;
  /// <summary>
  /// Получает свойство ID управляемого потока.
  /// </summary>
  public int ManagedThreadId { get { return ManagedThread.ManagedThreadId; } }
  /// <summary>
  /// Получает ссылку на поток, используемый для управления WorkerThread-ом
  /// </summary>
  public Thread ManagedThread
  {
    // This stays null until Init, so members that use it throw on an instance that was never
    // started. The factory methods always call Init.
    get { return _thread; }
    private set { _thread = value; }
  }
  /// <summary>
  /// Вернуть имя текущего потока
  /// </summary>
  /// <returns>Строка, содержащая имя потока</returns>
  public string Name { get { return ManagedThread.Name; } }

  #region Статичные конструкторы

  /// <summary>
  /// Создаёт и запускает WorkerThread
  /// </summary>
  /// <param name="work">Метод, режим</param>
  /// <param name="threadName">Имя потока</param>
  public static WorkerThread Start(ListenHandler work, string threadName)
  {
    // Started without state, so the context's State is null.
    var timerWorker = new WorkerThread(work, threadName);
    timerWorker.Init(null);
    return timerWorker;
  }

  /// <summary>
  /// Создаёт и запускает WorkerThread
  /// </summary>
  /// <param name="work">Метод, режим</param>
  public static WorkerThread Start(ListenHandler work)
  {
    var timerWorker = new WorkerThread(work, null);
    timerWorker.Init(null);
    return timerWorker;
  }

  /// <summary>
  /// Создаёт и запускает WorkerThread с передачей состояния
  /// </summary>
  /// <param name="workContext">Состояние, передаваемое в поток</param>
  /// <param name="work">Метод, режим</param>
  /// <param name="threadName">Имя потока</param>
  public static WorkerThread StartWithState(object workContext, ListenHandler work, string threadName)
  {
    var timerWorker = new WorkerThread(work, threadName);
    timerWorker.Init(workContext);
    return timerWorker;
  }

  /// <summary>
  /// Создаёт и запускает WorkerThread с передачей состояния
  /// </summary>
  /// <param name="workContext">Состояние, передаваемое в поток</param>
  /// <param name="work">Метод, режим</param>
  public static WorkerThread StartWithState(object workContext, ListenHandler work)
  {
    var timerWorker = new WorkerThread(work, null);
    timerWorker.Init(workContext);
    return timerWorker;
  }
  #endregion

  //------------------------------------------------------------------------------------------------------------

  /// <summary>
  /// Приостанавливает текущий поток, игнорируя прерывание ожидания
  /// </summary>
  /// <param name="millisecondsTimeout">Время сна в мс</param>
  [Obsolete("Устарело от 01.10.2014. Следует использовать класс DelayMaker либо метод Thread.Sleep")]
  public static void SleepSafely(int millisecondsTimeout)
  {
    try
    {
      // ThreadInterruptedException is swallowed, so an Interrupt only shortens the sleep and the
      // caller carries on.
      Thread.Sleep(millisecondsTimeout);
    }
    catch (ThreadInterruptedException)
    {
    }
  }

  /// <summary>
  /// Остановить исполнение
  /// </summary>
  public void Stop()
  {
    // Does nothing if the thread has already finished.
    if (!ManagedThread.IsAlive)
    {
      return;
    }
    // Abort wakes the thread from Sleep, Wait or Join and raises ThreadAbortException in it (an Interrupt
    // just before it made Mono's runtime abort the whole process: README).
    ManagedThread.Abort();
  }


  /// <summary>
  /// Ожидает завершения потока в течение заданного времени
  /// </summary>
  /// <param name="millisecondsTimeout"></param>
  public bool JoinWithTimeout(int millisecondsTimeout)
  {
    // Returns false if the thread is still running after the timeout.
    return ManagedThread.Join(millisecondsTimeout);
  }
  /// <summary>
  /// Создаёт и запускает поток
  /// </summary>
  /// <param name="workContext"></param>
  private void Init(object workContext)
  {
    // The stack size is 0x19000 bytes (100 KB). IsBackground keeps this thread from holding the
    // process open.
    ManagedThread = new Thread(WorkingThread, 0x19000)
    {
      IsBackground = true,
      Priority = ThreadPriority.Normal
    };

    var name = _threadName;
    // Without a name the thread keeps the default null Name.
    if (name != null)
    {
      ManagedThread.Name = name;
    }

    // The context carries this worker's cancellation token together with the caller's state.
    var workerContext = new ThreadContext(_workerCancellationTokenSource.Token, workContext);
    ManagedThread.Start(workerContext);
  }

  /// <summary>
  /// Делегат
  /// </summary>
  private readonly ListenHandler _work;
  
  /// <summary>
  /// Конструктор класса WorkerThread
  /// </summary>
  /// <param name="work">Делегат</param>
  /// <param name="threadName">Имя</param>
  private WorkerThread(ListenHandler work, string threadName = null)
  {
    _threadName = threadName;
    _work = work;
  }

  /// <summary>
  /// Делегат работы с потоком
  /// </summary>
  /// <param name="context">Контыекст выполнения</param>
  private void WorkingThread(object context)
  {
    // The worker runs once. Any looping is up to the delegate.
    _work((ThreadContext)context);
  }
} //EndClass
