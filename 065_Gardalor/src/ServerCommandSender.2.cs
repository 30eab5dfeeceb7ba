/*
 * Sends commands to one server URI with fixed credentials. GenerateEventCommands are queued and
 * batched by a dedicated background thread. Other commands run through the shared AsyncExecutor as
 * single requests. Batches also run on that executor, as one MultipleCommandsRequest each.
 * Failures of either kind are logged, not thrown.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading;
using Gardalor;
using Gardalor.ClientServer;
using Gardalor.RealTimeFrameProviding;
using Gardalor.Util;
using Common;

internal class ServerCommandSender
{
	private readonly string _serverUri;

	private readonly Gardalor.AuthInfo _authInfo;

	private readonly AsyncExecutor _asyncExecutor = new AsyncExecutor("ClientCommandsSender", 4, 256);

	/// <summary>
	/// Filled by ExecuteCommandAsync and drained only by the WorkFunc thread.
	/// </summary>
	private readonly ConcurrentQueue<GenerateEventCommand> _commandsQueue = new ConcurrentQueue<GenerateEventCommand>();

	/// <summary>
	/// Starts the batching thread at once. Its second argument is the thread's maximum stack size.
	/// The thread is a background thread, so it does not keep the process alive.
	/// </summary>
	public ServerCommandSender(string serverUri, Gardalor.AuthInfo authInfo)
	{
		this._serverUri = serverUri;
		this._authInfo = authInfo;
		Thread thread = new Thread(new ThreadStart(this.WorkFunc), SecurityConfig._SaCN5gJUKDYGglIpuOiSChBqngG());
		thread.IsBackground = true;
		thread.Name = "ClientMultipleCommandsSender";
		thread.Priority = ThreadPriority.BelowNormal;
		thread.Start();
	}

	/// <summary>
	/// GenerateEventCommands always take the batch path. Every other command runs on the executor.
	/// </summary>
	public void ExecuteCommandAsync(ChannelCommand channelCommand)
	{
		ServerCommandSender.AsyncCommandContext asyncCommandContext = new ServerCommandSender.AsyncCommandContext();
		asyncCommandContext.owner = this;
		asyncCommandContext.channelCommand = channelCommand;
		GenerateEventCommand generateEventCommand = asyncCommandContext.channelCommand as GenerateEventCommand;
		if (generateEventCommand != null)
		{
			this._commandsQueue.Enqueue(generateEventCommand);
			return;
		}
		this._asyncExecutor.ExecuteAsync(new Action(asyncCommandContext.InvokeSyncCommand));
	}

	public void ExecuteCommandSync(ChannelCommand channelCommand)
	{
		Exception ex = CommandRequestExecutor._hMd6UVcaqbnVLoeJ5mvouxqZHln(new ChannelCommandRequest(this._serverUri, channelCommand, this._authInfo));
		if (ex != null)
		{
			ErrorLogger._VUiQu1izIaH5kfouG3MoOiO7LBH(ex, "Ошибка выполнения команды.");
		}
	}

	/// <summary>
	/// Gathers up to 40 commands per batch until _jlGn028d6hmg2HRkLghwSGDUAv with tickCount and
	/// 1000.0 returns true. It sleeps 16 ms whenever the queue is empty. Empty batches are not
	/// sent.
	/// </summary>
	private void WorkFunc()
	{
		try
		{
			int tickCount = Environment.TickCount;
			Queue<GenerateEventCommand> queue = new Queue<GenerateEventCommand>();
			while (true)
			{
				ServerCommandSender.MultipleCommandsContext multipleCommandsContext = new ServerCommandSender.MultipleCommandsContext();
				multipleCommandsContext.owner = this;
				queue.Clear();
				while (queue.Count < 40 && !SecurityConfig._jlGn028d6hmg2HRkLghwSGDUAv(ref tickCount, 1000.0))
				{
					GenerateEventCommand generateEventCommand;
					if (this._commandsQueue.TryDequeue(out generateEventCommand))
					{
						queue.Enqueue(generateEventCommand);
					}
					else
					{
						Thread.Sleep(16);
					}
				}
				if (queue.Count != 0)
				{
					// ToArray snapshots the batch, so clearing the reused queue in the next pass
					// cannot change a batch still being sent.
					multipleCommandsContext.generateEventCommands = queue.ToArray();
					this._asyncExecutor.ExecuteAsync(new Action(multipleCommandsContext.SendMultipleCommands));
				}
			}
		}
		catch (Exception ex)
		{
			ErrorLogger._VUiQu1izIaH5kfouG3MoOiO7LBH(ex, "ClientMultipleCommandsSender->WorkFunc");
		}
	}

	/// <summary>
	/// Holds the command and its sender so the executor can run ExecuteCommandSync on its own
	/// thread.
	/// </summary>
	private sealed class AsyncCommandContext
	{
		internal void InvokeSyncCommand()
		{
			this.owner.ExecuteCommandSync(this.channelCommand);
		}

		public ChannelCommand channelCommand;

		public ServerCommandSender owner;
	}

	/// <summary>
	/// Holds one batch and its sender for one MultipleCommandsRequest on the executor; a new
	/// instance is made per batch.
	/// </summary>
	private sealed class MultipleCommandsContext
	{
		internal void SendMultipleCommands()
		{
			Exception ex = CommandRequestExecutor._hMd6UVcaqbnVLoeJ5mvouxqZHln(new MultipleCommandsRequest(this.owner._serverUri, this.generateEventCommands, this.owner._authInfo));
			if (ex != null)
			{
				ErrorLogger._VUiQu1izIaH5kfouG3MoOiO7LBH(ex, "Ошибка выполнения MultipleCommandsRequest.");
			}
		}

		public GenerateEventCommand[] generateEventCommands;

		public ServerCommandSender owner;
	}
}
