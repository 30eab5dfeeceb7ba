using System;
using GUISDK;
using PosTerminalPlugin.EventsReceiving.Events;

/// <summary>
/// A finished receipt in the receipt journal's list: its channel (ReceiptId, where the journal's archive viewer goes),
/// the channel's name, the receipt's text and its event's local time.
/// </summary>
internal class ReceiptListItem : IScrollableListViewItem
{
    public ReceiptListItem(string channelName, Guid channelId, PosTerminalFinishedReceiptEvent receiptEvent)
    {
        ChannelName = channelName;
        ReceiptId = channelId;
        ReceiptText = receiptEvent.ReceiptText;
        DateTimeLocal = receiptEvent.EventTime.ToLocalTime();
    }

    /// <summary>Raised to show the receipt's video full screen.</summary>
    public event Action OpenArchiveRequested;

    public string ChannelName { get; }

    public Guid ReceiptId { get; }

    public string ReceiptText { get; }

    public DateTime DateTimeLocal { get; }

    public void RequestOpenArchive() => OpenArchiveRequested?.Invoke();

    public bool Equals(IScrollableListViewItem item)
    {
        return item is ReceiptListItem other && other.ReceiptId == ReceiptId && other.DateTimeLocal == DateTimeLocal
            && other.ReceiptText == ReceiptText;
    }
}
