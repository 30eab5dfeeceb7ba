/*
 * Runs continuous PTZ commands on a worker thread that keeps resending the current command at a
 * fixed interval until told to stop. Reinitialization creates the bounded command queue and starts
 * ProcessPtzCommands. StartCommandSending clears _terminate and queues a command, and the loop
 * resends it every TimeToSleepMilliseconds, switching to any newer queued command.
 * StopCommandSending raises _terminate, waits for the loop to signal _internalLoopTerminated,
 * empties the queue and then sends the final command itself. Reinitialization must run before
 * either of these methods, since both use the queue it creates.
 */
using System;
using Gardalor.RealTimeFrameProviding;
using Basic.Queues;

namespace Basic.Device.Ptz
{
  #region class PtzControllerException.

  /// <summary>
  /// Carries the serialization constructor that a Serializable exception type needs so it can be
  /// rebuilt from SerializationInfo.
  /// </summary>
  [Serializable]
  public class PtzControllerException : ApplicationException
  {
    public PtzControllerException(string message) : base(message) {}

    public PtzControllerException(string message, Exception inner) : base(message, inner) {}

    protected PtzControllerException(
      System.Runtime.Serialization.SerializationInfo info,
      System.Runtime.Serialization.StreamingContext context) : base(info, context) {}
  }

  #endregion class PtzControllerException.

  /// <summary>
  /// Эмуляция работы PTZ-контроллера при использовании пакетной передачи команд http-интерфейсом.
  /// </summary>
  public abstract class PtzEmulationController<T> : PtzControllerBase where T : class
  {
    #region Константы.

    /// <summary>
    /// The outer loop waits at most this many milliseconds for a command before rechecking the
    /// cancellation token.
    /// </summary>
    private const int DqTimeout = 3000;

    /// <summary>
    /// Capacity handed to the queue created in Reinitialization; subclasses change it by overriding
    /// MaxQueueSize.
    /// </summary>
    private const int MaxQueueSizeDefault = 4;

    #endregion Константы.

    #region Поля.

    private WorkerThread _thCmdSender;

    #region Выполнение статических циклических PTZ-команд (pan-tilt, zoom-focus-iris и прочие)

    private DataQueue<T> _commandQueue;

    #endregion Выполнение статических циклических PTZ-команд (pan-tilt, zoom-focus-iris и прочие)

    #endregion Поля.

    #region Свойства.

    #region Свойства получения настроек выполнения PTZ-команд.

    /// <summary>
    /// Pause between two sends of the repeated command inside the worker loop.
    /// </summary>
    protected abstract int TimeToSleepMilliseconds { get; }

    #endregion Свойства получения настроек выполнения PTZ-команд.

    /// <summary>
    /// Определяет размер очереди команд выполняемых в потоке выполнения PTZ-команд.
    /// </summary>
    protected virtual int MaxQueueSize
    {
      get { return MaxQueueSizeDefault; }
    }

    #endregion Свойства.

    #region Методы.

    #region Методы выполнения PTZ-команд.

    /// <summary>
    /// Does the actual send: from the worker thread while repeating, and from the caller's thread
    /// in StopCommandSending.
    /// </summary>
    protected abstract void _SendPtzCommand(T command);

    #endregion Методы выполнения PTZ-команд.

    #endregion Методы.

    #region Поля, с примитивными типами для обеспечения атомарности чтения/записи

    /// <summary>
    /// Starts true so no run happens before StartCommandSending; volatile because the worker reads
    /// it while other threads write it.
    /// </summary>
    private volatile bool _terminate = true;

    #endregion Поля, с примитивными типами для обеспечения атомарности чтения/записи

    #region События.

    /// <summary>
    /// Starts signaled, meaning no run is in progress; reset on each start and set in the worker's
    /// finally when a run ends.
    /// </summary>
    private readonly System.Threading.AutoResetEvent _internalLoopTerminated =
      new System.Threading.AutoResetEvent(true);

    #endregion События.

    #region Конструкторы.

    protected PtzEmulationController()
    {
    }

    protected PtzEmulationController(ConnectionParameters conParams)
      : base(conParams)
    {
    }

    protected PtzEmulationController(string cameraAddress, string userName, string userPassword, Guid channelId,
      int? channelIndex = null)
      : base(cameraAddress, userName, userPassword, channelId, channelIndex, null, null)
    {
    }

    #endregion Конструкторы.

    #region Методы, реализующие интерфейсные функции PTZ-контроллера.

    public override void Reinitialization()
    {
      // Each call creates a new queue and starts a new worker; an earlier worker is not stopped
      // here.
      _commandQueue = new DataQueue<T>(MaxQueueSize, false, false);

      _thCmdSender = WorkerThread.Start(new ListenHandler(ProcessPtzCommands));
    }

    /// <summary>
    /// Any failure while stopping is logged, not rethrown; the queue is left as it is.
    /// </summary>
    public override void CleanUp()
    {
      try
      {
        if (_thCmdSender != null)
        {
          _thCmdSender.Stop();
          _thCmdSender = null;
        }
      }
      catch (Exception exc)
      {
        LogFacade.LogExceptionMessage(exc, "51D12FF8-9B65-4A6B-8B34-7EE81E6D92AF");
      }
    }

        #endregion Методы, реализующие интерфейсные функции PTZ-контроллера.

        #region Выполнение циклических PTZ-команд (pan-tilt, zoom-focus-iris).

        /// <summary>
        /// Метод выполнения в отдельном потоке команд выполняющих какую-либо непрерывную (циклическую) PTZ-операцию: pan-tilt, zoom-focus-iris и пр.
        /// </summary>
        protected void ProcessPtzCommands(ThreadContext threadArgs)
        {
            try
            {
                var token = threadArgs.Token;

                while (!token.IsCancellationRequested)
                {
                    var command = _commandQueue.Dequeue(DqTimeout);
                    // A null result means the wait timed out with nothing queued, so the loop goes
                    // back to check cancellation.
                    if (command == null)
                        continue;

                    try
                    {
                        // If _terminate is already set, the dequeued command is dropped without
                        // being sent.
                        while (!_terminate)
                        {
                            // Отправка команды PTZ-операции
                            SendPtzCommand(command);

                            // A newer queued command replaces the current one; otherwise the same
                            // command is sent again on the next pass.
                            var newCommand = _commandQueue.Dequeue();
                            if (newCommand != null)
                                command = newCommand;

                            // Задержка перед отправкой следующей команды
                            WorkerThread.SleepSafely(TimeToSleepMilliseconds);
                        }
                  }
                  catch (Exception exc)
                  {
                      LogFacade.LogExceptionMessage(exc, "Ошибка при выполнении PTZ-команды",
                                    "0745AA1E-DA63-486D-9F22-8CA4927692EA");
                  }
                  finally
                  {
                      // Set even when the inner loop never ran or threw, so a waiting
                      // StopCommandSending is released either way.
                      _internalLoopTerminated.Set();
                  }
                }
            }
            catch (Exception exc)
            {
                LogFacade.LogExceptionMessage(exc,
                    "Ошибка при выполнении потока выполнения PTZ-команд", "3AC0DE0A-8FFF-4818-9D9C-212215EBE9F6");
            }
        }

        private void SendPtzCommand(T command)
        {
            _SendPtzCommand(command);
        }

        protected void StartCommandSending(T command)
        {
            // The event is reset before _terminate is cleared, so StopCommandSending waits for the
            // run this call begins rather than a signal left by an earlier one.
            _internalLoopTerminated.Reset();
            _terminate = false;
            _commandQueue.Enqueue(command);
        }

        protected virtual void StopCommandSending(T command)
        {
            if (!_terminate)
            {
                _terminate = true;

                // Waits up to 15 seconds; on timeout the exception leaves the queue uncleared and
                // the final command unsent.
                if (!_internalLoopTerminated.WaitOne(15000))
                    throw new TimeoutException(
                        "Не удалось дождаться завершения внутреннего цикла для выполнения PTZ-команд");

                // Emptied after the loop has stopped, so commands queued but never picked up are
                // not taken by the worker later.
                _commandQueue.Clear();
            }

            // Sent even when nothing was running, directly on the calling thread.
            SendPtzCommand(command);
        }

        #endregion Выполнение циклических PTZ-команд (pan-tilt, zoom-focus-iris).
    }
}
