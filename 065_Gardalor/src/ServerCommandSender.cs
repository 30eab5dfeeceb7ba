/*
 * Sends channel commands to one server. GenerateEventCommand instances are queued, and a
 * background thread started in the constructor batches them into MultipleCommandsRequest calls.
 * All other commands go one at a time through the async executor or run synchronously. Request
 * failures are logged, not thrown.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using Gardalor;
using Gardalor.ClientServer;
using Gardalor.IpDevices.Commands;
using Gardalor.RealTimeFrameProviding;
using Gardalor.Util;

internal class ServerCommandSender
{
	private readonly ServerUrls _serverUrls;
	private readonly AuthInfo _authInfo;
	private readonly AsyncExecutor _asyncExecutor = new AsyncExecutor("ClientCommandsSender", 4, 256);
	private readonly ConcurrentQueue<GenerateEventCommand> _commandsQueue = new ConcurrentQueue<GenerateEventCommand>();

	public ServerCommandSender(ServerUrls serverUrls, AuthInfo authInfo)
	{
		_serverUrls = serverUrls;
		_authInfo = authInfo;

		ThreadWrapper.Run(WorkFunc, "ClientMultipleCommandsSender", System.Threading.ThreadPriority.BelowNormal,
			ThreadUtils.ThreadMaxStackSize);
	}

	public void ExecuteCommandAsync(ChannelCommand channelCommand)
	{
		var command = channelCommand as GenerateEventCommand;
		if (command != null)
			_commandsQueue.Enqueue(command);
		else
			_asyncExecutor.ExecuteAsync(() => { ExecuteCommandSync(channelCommand); });
	}

	public void ExecuteCommandSync(ChannelCommand channelCommand)
	{
		// ExecuteCommand returns the exception instead of throwing, so a failed command is only
		// logged.
		var exception = ServerRequestExecutor.ExecuteCommand(new ChannelCommandRequest(_serverUrls, channelCommand, _authInfo));
		if (exception != null)
			ErrorLogger.ReportException(exception, "Ошибка выполнения команды.");
	}

	private void WorkFunc(ThreadArgs threadArgs)
	{
		try
		{
			int batchStart = Environment.TickCount;
			Queue<GenerateEventCommand> generateEventCommands = new Queue<GenerateEventCommand>();
			while (threadArgs.IsNotCanceled)
			{
				generateEventCommands.Clear();
				while (threadArgs.IsNotCanceled)
				{
					// A batch ends once the 1000 ms check on batchStart fires or 40 commands are
					// collected. The count is checked before dequeuing, so a batch never exceeds
					// 40.
					if (TimeoutChecks.RestartIfElapsed(ref batchStart, 1000.0) || generateEventCommands.Count >= 40)
						break;
					GenerateEventCommand command;
					if (_commandsQueue.TryDequeue(out command))
						generateEventCommands.Enqueue(command);
					else
						System.Threading.Thread.Sleep(16);
				}

				if (generateEventCommands.Count != 0)
				{
					// ToArray copies the batch, because the queue is cleared for the next batch
					// before the executor may run this request.
					var commands = generateEventCommands.ToArray();
					_asyncExecutor.ExecuteAsync((() =>
					{
						var exception =
							ServerRequestExecutor.ExecuteCommand(new MultipleCommandsRequest(_serverUrls, commands, _authInfo));
						if (exception != null)
							ErrorLogger.ReportException(exception, "Ошибка выполнения MultipleCommandsRequest.");
					}));
				}
			}
		}
		catch (Exception ex)
		{
			// Any exception leaves both loops, so the thread stops after logging it.
			ErrorLogger.ReportException(ex, "ClientMultipleCommandsSender->WorkFunc");
		}
	}
}
