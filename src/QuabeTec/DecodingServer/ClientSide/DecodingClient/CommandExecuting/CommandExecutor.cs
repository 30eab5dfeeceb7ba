/*
 * Sends commands to a separate decoding server through two named shared-memory files and waits for
 * the matching result. Execute holds a global named mutex, writes the serialized command to the
 * commands file, and reads results until one carries the command's Id. Serialization,
 * cancellation, timeout and shared-memory errors are rethrown as CommandExecutorException.
 */
using System;
using System.Runtime.Serialization;
using System.Threading;
using QuabeTec.DecodingServer.ClientSide.DecodingClient.CommandExecuting;
using QuabeTec.DecodingServer.Common.Serializing;
using QuabeTec.DecodingServer.Common.SharedMemory;
using Gardalor.DecodingProviding;

namespace QuabeTec.DecodingServer.ClientSide.DecodingClient.CommandExecuting
{
	[Serializable]
	[GardalorSerializable]
	internal class CommandExecutorException : Exception
	{
		public CommandExecutorException()
		{
		}

		public CommandExecutorException(string message)
			: base(message)
		{
		}

		public CommandExecutorException(string message, Exception inner)
			: base(message, inner)
		{
		}

		protected CommandExecutorException(
			SerializationInfo info,
			StreamingContext context) : base(info, context) { }
	}
}

internal class CommandExecutor : IDisposable
{
	private readonly Guid _decoderId;
	private readonly ISharedMemoryAccessor _commandsFile;
	private readonly CommandSerializer _commandSerializer = new CommandSerializer();
	private readonly IFrameReader _commandsResultsFile;
	private readonly int _commandsTimeout;
	/// <summary>
	/// Five seconds longer than the command timeout; for example, a 10 s timeout gives a 15000 ms
	/// mutex wait.
	/// </summary>
	private readonly int _mutexTimeout;

	public CommandExecutor(Guid decoderId, TimeSpan timeout, ISharedMemoryFactory buffersFactory)
	{
		if (buffersFactory == null) throw new ArgumentNullException("buffersFactory");
		_decoderId = decoderId;
		_commandsTimeout = (int)timeout.TotalMilliseconds;
		_mutexTimeout = (int)(timeout + TimeSpan.FromSeconds(5)).TotalMilliseconds;
		try
		{
			// Both files are opened, not created, so the server must already have made them for
			// this decoder id; the "N" format writes the id as 32 hex digits without hyphens.
			_commandsFile = buffersFactory.CreateSharedMemoryAccessor(
				"Commands_" + decoderId.ToString("N")
				, SharedMemoryFileMode.OpenExisting
				, 8192
				, 1);
			_commandsResultsFile = buffersFactory.CreateSharedMemoryReader(
				"CommandsResults_" + decoderId.ToString("N")
				, SharedMemoryFileMode.OpenExisting
				, 8192
				, 1);
		}
		catch (WaitHandleCannotBeOpenedException exc)
		{
			// If the results file fails to open, the commands file that is already open is
			// disposed before the exception leaves the constructor.
			if (_commandsFile != null) _commandsFile.Dispose();
			throw new CommandExecutorException("Сервер декодирования не найден", exc);
		}
		catch
		{
			if (_commandsFile != null) _commandsFile.Dispose();
			throw;
		}
	}

	public IdentifiedItem Execute(SessionBase command)
	{
		if (command == null) throw new ArgumentNullException("command");
		return ExecuteUnderMutex(command);
	}

	public void Dispose()
	{
		_commandsFile.Dispose();
		_commandsResultsFile.Dispose();
	}


	private IdentifiedItem ExecuteInternal(SessionBase command)
	{
		byte[] serializedCommand;
		IdentifiedItem res;
		try
		{
			serializedCommand = _commandSerializer.SerializeCommand(command);
			_commandsFile.Write(serializedCommand, 0, serializedCommand.Length, _commandsTimeout, CancellationToken.None);

			// Results with another command's Id are dropped and reading goes on. Each read is
			// bounded on its own by the command timeout, so the total wait has no fixed limit
			// while mismatched results keep arriving.
			while (true)
				using (ISharedImage commandsResultLock = _commandsResultsFile.ReadFrame(_commandsTimeout, CancellationToken.None))
				using (RefCountedByteView serializedCommandResult = commandsResultLock.GetPlaneData())
					if ((res = _commandSerializer.DeserializeResult(UnsafeBytesExtensions.ToByteArray(serializedCommandResult))).Id == command.Id)
						break;
		}
		catch (CommandSerializerException exc)
		{
			throw new CommandExecutorException("Ошибка сериализации", exc);
		}
		catch (OperationCanceledException exc)
		{
			throw new CommandExecutorException("Операция прервана", exc);
		}
		catch (TimeoutException exc)
		{
			throw new CommandExecutorException("Таймаут выполнения команды", exc);
		}
		catch (SharedMemoryAccessException exc)
		{
			throw new CommandExecutorException("Ошибка при выполнении команды, файл был разрушен", exc);
		}

		return res;
	}

	private IdentifiedItem ExecuteUnderMutex(SessionBase command)
	{
		// The Global prefix puts the mutex in the machine-wide namespace, so clients in different
		// sessions that use this decoder id wait on each other.
		string mutexName = @"Global\CommandsMutex_" + _decoderId.ToString("N");
		bool createdNew;
		using (var mutex = MutexFactory.GetInstance().GetProvider().CreateMutex(mutexName, out createdNew))
		{
			try
			{
				// An abandoned-mutex exception is swallowed, and execution goes on as if the wait
				// had succeeded.
				if (!mutex.WaitOne(_mutexTimeout, false))
					throw new CommandExecutorException("Не дождались получения мьютекса");
			}
			catch (AbandonedMutexException)
			{
				// ignored
			}

			try
			{
				return ExecuteInternal(command);
			}
			finally
			{
				// Released in finally, so a command that throws does not leave the mutex held.
				mutex.ReleaseMutex();
			}
		}
	}
}
