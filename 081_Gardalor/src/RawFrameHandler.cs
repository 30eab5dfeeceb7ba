/*
 * Deserializes a raw byte payload into a recipient id and a frame, then hands both to the
 * connection manager. A null parse result drops the payload without notifying anyone. A parse
 * failure is logged and rethrown.
 */
using System;
using System.Threading.Tasks;
using Gardalor;

internal class RawFrameHandler
{
    private readonly ConnectionManager _connectionManager;
    private readonly IMcLogger _logger = LoggerFactory.CreateLogger("CommandProcessors");

    public RawFrameHandler(ConnectionManager connectionManager)
    {
        _connectionManager = connectionManager;
    }

    public Task ProcessFrameAsync(byte[] data)
    {
        var rawFrame = ParseRawFrame(data);
        // Returning a completed task here means the caller cannot tell a dropped payload from a
        // delivered one.
        if (rawFrame == null)
            return Task.CompletedTask;

        // Item1 is the id of the recipient the frame is routed to, and Item2 is the frame itself.
        var frameRecipient = rawFrame.Item1;
        var frame = rawFrame.Item2;

        _connectionManager.ApplyConnectionDataReceived(frameRecipient, frame);
        return Task.CompletedTask;
    }

    private Tuple<Guid, Gardalor.Frames.RawFrame> ParseRawFrame(byte[] data)
    {
#pragma warning disable PC001
        try
        {
            return WebSocketRawFrameSerializer.Deserialize(data);
        }
        catch (Exception ex)
        {
            _logger.LogException(ex, "Ошибка при парсинге сырого кадра");
            // Rethrowing keeps the original stack. Because ProcessFrameAsync is not async, the
            // exception reaches its caller synchronously instead of through the returned Task.
            throw;
        }
#pragma warning restore PC001
    }
}
