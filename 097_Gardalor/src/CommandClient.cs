/*
 * Sends a serialized command to a decoding server through a shared-memory command buffer and waits
 * on a second shared-memory buffer for the result that carries the same command id. Both buffers
 * are opened, not created, under names built from the server id, so the server must already have
 * created them. Each Execute call holds a Global named mutex for the server id for the whole
 * write-then-read exchange, so clients using that server id take turns. Serialization,
 * cancellation, timeout and corrupted-memory errors are rewrapped as CommandExecutorException.
 */
using System;
using System.Security;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Threading;
using QuabeTec.DecodingServer.ClientSide.DecodingClient.CommandExecuting;
using QuabeTec.DecodingServer.Common.SharedMemory;
using QuabeTec.DecodingServer.Common.Serializing;
using Gardalor.DecodingProviding;

class CommandClient : IDisposable
{
    private readonly Guid _serverId;

    private readonly ISharedMemoryReader _resultsReader;
    private readonly ISharedMemoryWriter _commandsWriter;
    private readonly Int32 _timeoutMs;
    private readonly Int32 _mutexTimeoutMs;
    private readonly CommandSerializer _serializer = new CommandSerializer();


    public CommandClient(Guid id, TimeSpan timeout, ISharedMemoryFactory buffersFactory)
    {
        if (buffersFactory == null) {
            throw new ArgumentNullException("buffersFactory");
        }

        _serverId = id;

        // The timeout is cut to whole milliseconds and used for each single buffer write and read;
        // for example, 10 s gives 10000 ms.
        _timeoutMs = (Int32)timeout.TotalMilliseconds;
        // The mutex wait is five seconds longer than the buffer timeout; for example, 10 s gives
        // 15000 ms.
        _mutexTimeoutMs = (Int32)(timeout + TimeSpan.FromSeconds(5)).TotalMilliseconds;

        try {
            // The name is the prefix followed by the id as 32 hex digits without dashes ("N"
            // format), opened as one buffer of 8192 bytes.
            _commandsWriter = buffersFactory.OpenWriter(
                String.Format("{0}{1:N}", (Object)"Commands_", (Object)id),
                SharedMemoryFileMode.OpenExisting,
                8192,
                1
                );
            _resultsReader = buffersFactory.OpenReader(
                String.Format("{0}{1:N}", (Object)"CommandsResults_", (Object)id),
                SharedMemoryFileMode.OpenExisting,
                8192,
                1
                );
        } catch (WaitHandleCannotBeOpenedException ex) {
            // If the writer opened but the reader did not, the writer is released here so its
            // handle does not stay open; the not-found case is rewrapped.
            if (_commandsWriter != null) {
                _commandsWriter.Dispose();
            }
            throw new CommandExecutorException("Сервер декодирования не найден", ex);
        } catch {
            if (_commandsWriter != null) {
                _commandsWriter.Dispose();
            }
            throw;
        }
    }


    /// <summary>
    /// Rejects null, then runs the exchange under the cross-process mutex.
    /// </summary>
    public CommandResult Execute(Command command)
    {
        if (command == null) {
            throw new ArgumentNullException("command");
        }

        return ExecuteLocked(command);
    }


    public void Dispose()
    {
        _commandsWriter.Dispose();
        _resultsReader.Dispose();
    }


    /// <summary>
    /// Writes the command bytes, then reads results until one has this command's id; results for
    /// other ids are dropped. The loop ends only with a matching result or an exception, and the
    /// catches below rewrap the listed exception types.
    /// </summary>
    private CommandResult ExecuteCore(
        Command command)
    {
        try {
            var bytes = _serializer.Serialize(command);

            _commandsWriter.
                Write(
                    bytes,
                    0,
                    bytes.Length,
                    _timeoutMs,
                    default(CancellationToken)
                );

            while (true) {
                // The session and its metadata buffer are disposed at the end of each pass,
                // including on continue, before the next read.
                using (var session = _resultsReader.
                    Read(_timeoutMs, default(CancellationToken)))
                using (var buffer = session.GetMetadata()) {
                    var cmdResult = _serializer.
                        DeserializeResult(
                            CommandStreamReader.
                                ReadAll(buffer)
                        );

                    // A result left over from an earlier command that was abandoned would
                    // otherwise be returned for this one.
                    if (cmdResult.CommandId != command.Id) {
                        continue;
                    }

                    return cmdResult;
                }
            }
        } catch (CommandSerializerException ex) {
            throw new CommandExecutorException("Ошибка сериализации", ex);
        } catch (OperationCanceledException ex) {
            throw new CommandExecutorException("Операция прервана", ex);
        } catch (TimeoutException ex) {
            throw new CommandExecutorException("Таймаут выполнения команды", ex);
        } catch (SharedMemoryAccessException ex) {
            throw new CommandExecutorException("Ошибка при выполнении команды, файл был разрушен", ex);
        }
    }


    private CommandResult ExecuteLocked(
        Command command)
    {
        // The Global\ prefix puts the mutex in the machine-wide namespace so processes in
        // different sessions share it.
        var mutexName = String.Format("{0}{1:N}", (Object)@"Global\CommandsMutex_", (Object)_serverId);

        Boolean createdNew;
        // Grants the World SID full control so processes under other accounts can open and wait on
        // the same mutex.
        var rule = new MutexAccessRule(
            new SecurityIdentifier(
                WellKnownSidType.WorldSid,
                null
            ),
            MutexRights.FullControl,
            AccessControlType.Allow
        );
        var security = new MutexSecurity();
        security.AddAccessRule(rule);

        using (var mutex = new Mutex(
            false,
            mutexName,
            out createdNew,
            security
        )) {
            // An AbandonedMutexException means a previous holder ended without releasing it; the
            // wait still gave this thread ownership, so the exchange continues.
            try {
                if (!mutex.WaitOne(_mutexTimeoutMs, false)) {
                    throw new CommandExecutorException("Не дождались получения мьютекса");
                }
            } catch (AbandonedMutexException) {}

            // Release happens in finally so a failing exchange never leaves the mutex held; it is
            // reached only after a successful wait, because a failed wait throws first.
            try {
                return ExecuteCore(command);
            } finally {
                mutex.ReleaseMutex();
            }
        }
    }
}
