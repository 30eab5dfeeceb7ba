/*
 * Runs a long-running background task that keeps pulling decoded text from PosCommandReader. It
 * raises MessageReceived with everything up to and including the last line break seen, and keeps
 * any trailing partial line for the next read. Instances are created only through Start. Dispose
 * only requests cancellation; the reader and token source are disposed by the continuation once
 * the loop exits.
 */
using System;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using PosTerminalPlugin.Settings;

internal class PosMessageListener : IDisposable
{
    public event Action<string> MessageReceived;

    private readonly CancellationTokenSource _cancellationTokenSource;
    private readonly PosCommandReader _commandReader;
    private readonly PosTerminalLogger _logger;
    private readonly StringBuilder _messageBuilder = new StringBuilder();
    private Task _listenTask;

    private PosMessageListener(PosTerminalChannelSettings settings, PosTerminalLogger logger)
    {
        _logger = logger;
        _commandReader = new PosCommandReader(settings, logger);
        _cancellationTokenSource = new CancellationTokenSource();
    }

    public static PosMessageListener Start(PosTerminalChannelSettings settings, PosTerminalLogger logger)
    {
        var listener = new PosMessageListener(settings, logger);
        listener.StartListening();
        return listener;
    }

    public void Dispose()
    {
        _cancellationTokenSource.Cancel();
    }

    private void StartListening()
    {
        _listenTask = new Task(RunListener, TaskCreationOptions.LongRunning);
        // The continuation runs however the task finishes, so the connection is released after the
        // loop stops.
        _listenTask.ContinueWith(OnListenerCompleted);
        _listenTask.Start();
    }

    private void Listen(CancellationToken cancellationToken)
    {
        while (!cancellationToken.IsCancellationRequested)
        {
            try
            {
                var data = _commandReader.ReadResponse(cancellationToken);
                var lastLineBreak = data.LastIndexOfAny(new[]
                {
                    '\n',
                    '\r'
                });

                // Text without a line break is held until a later chunk completes the line.
                if (lastLineBreak == -1)
                {
                    _messageBuilder.Append(data);
                    continue;
                }

                var completeLines = data.Substring(0, lastLineBreak + 1);
                _messageBuilder.Append(completeLines);
                MessageReceived?.Invoke(_messageBuilder.ToString());
                _messageBuilder.Clear();

                // Text after the last break starts the next message: for example, "a\nb" raises
                // "a\n" and keeps "b".
                var remainder = data.Substring(completeLines.Length, data.Length - completeLines.Length);
                _messageBuilder.Append(remainder);
            }
            catch (Exception ex)
            {
                _logger.LogException(ex, "Error while processing POS message");
                // The 5-second pause spaces out retries after a failure.
                Thread.Sleep(5000);
            }
        }
    }

    private void RunListener()
    {
        Listen(_cancellationTokenSource.Token);
    }

    private void OnListenerCompleted(Task task)
    {
        _cancellationTokenSource.Dispose();
        _commandReader.Dispose();
    }
}
