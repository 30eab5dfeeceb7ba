/*
 * Sends commands to one server address using fixed credentials. Asynchronous GenerateEventCommand
 * items are queued, and a background thread started in the constructor groups them into
 * MultipleCommandsRequest batches. Other asynchronous commands run one at a time on the
 * AsyncExecutor, and the synchronous path sends on the caller's thread. Request errors are passed
 * to ErrorReporter rather than thrown.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading;
using Gardalor;
using Gardalor.ClientServer;
using Gardalor.RealTimeFrameProviding;
using Gardalor.Util;

internal class ChannelCommandSender
{
    private readonly string _address;
    private AuthInfo _authInfo;
    private readonly AsyncExecutor _asyncExecutor = new AsyncExecutor("ClientCommandsSender", 4, 256);
    private readonly ConcurrentQueue<GenerateEventCommand> _commandsQueue = new ConcurrentQueue<GenerateEventCommand>();

    public ChannelCommandSender(string address, AuthInfo authInfo)
    {
        _address = address;
        _authInfo = authInfo;
        ThreadUtils.StartThread(WorkFunc, "ClientMultipleCommandsSender", ThreadPriority.BelowNormal);
    }

    public void ExecuteCommandAsync(ChannelCommand channelCommand)
    {
        GenerateEventCommand generateEventCommand = channelCommand as GenerateEventCommand;
        if (generateEventCommand != null)
        {
            _commandsQueue.Enqueue(generateEventCommand);
            return;
        }

        _asyncExecutor.ExecuteAsync((() => ExecuteCommandSync(channelCommand)));
    }

    /// <summary>
    /// There is no type check here, so a GenerateEventCommand sent synchronously goes out alone
    /// instead of in a batch.
    /// </summary>
    public void ExecuteCommandSync(ChannelCommand channelCommand)
    {
        System.Exception error = ServerRequestExecutor.Execute(new ChannelCommandRequest(_address, channelCommand, _authInfo));
        if (error != null)
        {
            ErrorReporter.Report(error, "Ошибка выполнения команды.");
        }
    }

    private void WorkFunc()
    {
        try
        {
            int lastSendTick = Environment.TickCount;
            Queue<GenerateEventCommand> batch = new Queue<GenerateEventCommand>();
            while (true)
            {
                batch.Clear();
                // A batch closes at 40 commands or once TimeHelper.HasElapsed reports that the
                // 1000 ms interval has passed. While the queue is empty the thread sleeps 16 ms
                // between polls, so an idle sender wakes about 60 times a second.
                while (batch.Count < 40 && !TimeHelper.HasElapsed(ref lastSendTick, 1000.0))
                {
                    GenerateEventCommand command;
                    if (_commandsQueue.TryDequeue(out command))
                    {
                        batch.Enqueue(command);
                    }
                    else
                    {
                        System.Threading.Thread.Sleep(16);
                    }
                }

                // A window that collected no commands sends no request.
                if (batch.Count != 0)
                {
                    // The array is a snapshot because the lambda runs later on the executor, while
                    // the next iteration clears and refills batch.
                    GenerateEventCommand[] generateEventCommands = batch.ToArray();
                    _asyncExecutor.ExecuteAsync((() =>
                    {
                        Exception ex = ServerRequestExecutor.Execute(new MultipleCommandsRequest(_address, generateEventCommands, _authInfo));
                        if (ex != null)
                        {
                            ErrorReporter.Report(ex, "Ошибка выполнения MultipleCommandsRequest.");
                        }
                    }));
                }
            }
        }
        catch (Exception ex)
        {
            // An exception that escapes the loop is reported here and ends the thread.
            ErrorReporter.Report(ex, "ClientMultipleCommandsSender->WorkFunc");
        }
    }
}
