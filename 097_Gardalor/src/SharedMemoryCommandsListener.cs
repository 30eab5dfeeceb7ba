/*
 * Serves client commands over a shared memory CommandChannel on one background thread of
 * below-normal priority. The thread calls WriteCommandsResult with the IFrameConverter handler in
 * a loop until the token is cancelled; it skips timeouts, logs other errors, and sets _completeEvt
 * on any exit. Dispose cancels and returns at once, while a pool task waits up to 120000 ms for
 * that event before closing the channel. As a result, Close comes after the loop has left the
 * channel when the thread stops in time.
 */
using System;
using System.Threading;
using Gardalor;
using Gardalor.Util;

/// <summary>
/// Service for getting client commands from SharedMemory.
/// </summary>
internal sealed class SharedMemoryCommandsListener : IDisposable
{
    private readonly IFrameConverter _commandHandler;

    private readonly CommandChannel _commandChannel;

    private readonly IMcLogger _log;

    private readonly CancellationTokenSource _cts = new CancellationTokenSource();

    /// <summary>
    /// Starts unset and is set only in the finally block of Working, however the loop ends.
    /// </summary>
    private readonly ManualResetEvent _completeEvt = new ManualResetEvent(false);

    public SharedMemoryCommandsListener(IFrameConverter commandHandler,
                            ISharedMemoryFactory sharedMemoryBuffersFactory,
                            IMcLogger errorsLogger)
    {
        if (commandHandler == null)
        {
            throw new ArgumentNullException("commandHandler");
        }

        if (sharedMemoryBuffersFactory == null)
        {
            throw new ArgumentNullException("sharedMemoryBuffersFactory");
        }

        if (errorsLogger == null)
        {
            throw new ArgumentNullException("errorsLogger");
        }

        _commandChannel = new CommandChannel(ServerConstants.ProtocolId, ServerConstants.ShortTimeout,
            sharedMemoryBuffersFactory);

        _commandHandler = commandHandler;
        _log = errorsLogger;

        var workingThread = new Thread(Working)
        {
            IsBackground = true,
            Name = "SharedMemoryCommandsListener",
            Priority = ThreadPriority.BelowNormal
        };
        workingThread.Start();
    }

    public void Dispose()
    {
        try
        {
            _cts.Cancel();

            // Not awaited: Dispose returns before the channel is closed.
            System.Threading.Tasks.Task.Run(() => _DisposeAsync());
        }
        catch (Exception e)
        {
            _log.LogInfoException(e, "Ошибка при CommandsListener->Dispose");
        }
    }

    private async System.Threading.Tasks.Task _DisposeAsync()
    {
        try
        {
            // If the wait throws, Close is skipped and the error is only noticed.
            await _completeEvt.WaitOneAsync(120000, CancellationToken.None);
            _commandChannel.Close();
        }
        catch (Exception e)
        {
            e.NoticeException("ShLis->DisAsync");
        }
    }

    private void Working()
    {
        try
        {
            while (!_cts.IsCancellationRequested)
            {
                try
                {
                    // The token is passed in so that a blocked read can end with
                    // OperationCanceledException, which ends the thread.
                    _commandChannel.WriteCommandsResult(_commandHandler, _cts.Token);
                }
                catch (OperationCanceledException)
                {
                    return;
                }
                catch (System.TimeoutException)
                {
                    //timeout при ожидании готовности блока в разделяемой памяти не говорит о  
                    //невозможности дальнейшего чтения, поэтому не останавливаем поток и просто продолжаем цикл
                }
                catch (Exception e)
                {
                    _log.LogInfoException(e,"Произошла непредвиденная ошибка при чтении команд");
                }
            }
        }
        catch (Exception e)
        {
            e.NoticeException("ShListen: Непредвиденная ошибка");
        }
        finally
        {
            _completeEvt.Set();
        }
    }
}
