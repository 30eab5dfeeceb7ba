/*
 * Groups incoming POS text messages into receipts. Each message is split into non-empty rows, and
 * each row is stored under a lock and raised at once as a row event. A finished-receipt event with
 * the start time and the newline-joined text is raised when a row holds a starting or ending
 * substring, when the line cap is reached, or when the timeout passes with no new message. The
 * message handler and the one-shot timer both call FinishReceipt and share the line list through
 * one lock.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Timers;
using Gardalor.RealTimeFrameProviding;
using PosTerminalPlugin.EventsReceiving.Events;
using PosTerminalPlugin.Settings;

class ReceiptMonitor : IDisposable
{
	/// <summary>
	/// A receipt is forced to finish once it holds this many rows.
	/// </summary>
	private const int _maxReceiptLinesCount = 10000;

	private readonly PosMessageListener _sourceListener;
	private readonly PosTerminalChannelSettings _settings;

	private DateTime _receiptStart;

	private readonly Timer _checkReceiptEnding = new Timer();

	private readonly List<string> _receiptLines = new List<string>();
	private readonly object _receiptLock = new object();

	public ReceiptMonitor(PosTerminalChannelSettings settings)
	{
		_settings = settings;

		var logger = new PosTerminalLogger(settings);
		_sourceListener = PosMessageListener.Start(settings, logger);
		_sourceListener.MessageReceived += OnMessageReceived;

		// For example, 5 seconds becomes 5000 ms.
		var intervalInMilliseconds = (int)TimeSpan.FromSeconds(_settings.ReceiptEndingTimeoutSeconds).TotalMilliseconds;
		_checkReceiptEnding.Interval = intervalInMilliseconds;
		// The timer fires only once per Start, so one quiet period finishes at most one receipt.
		_checkReceiptEnding.AutoReset = false;
		_checkReceiptEnding.Elapsed += OnCheckReceiptEndingElapsed;
	}

	public event Action<RawEvent> ReceiptEventReceived;

	public void Dispose()
	{
		_checkReceiptEnding.Elapsed -= OnCheckReceiptEndingElapsed;
		_checkReceiptEnding.Close();

		_sourceListener.MessageReceived -= OnMessageReceived;
		_sourceListener.Dispose();
	}

	private static IEnumerable<string> SplitRows(string value)
	{
		// '\r' and '\n' are separators on their own, so "\r\n" leaves an empty entry between them,
		// and the caller skips it.
		return value.Split(new char[] { '\r', '\n' });
	}

	private void OnMessageReceived(string value)
	{
		// Stopping and then restarting at the end measures the timeout from the last message, not
		// from the first.
		_checkReceiptEnding.Stop();

		foreach (var valueRow in SplitRows(value))
		{
			if (string.IsNullOrEmpty(valueRow))
			{
				continue;
			}
			lock (_receiptLock)
			{
				// Pending rows are flushed first, so the starting row opens the new receipt
				// instead of closing the old one.
				if (_settings.ReceiptStartingSubstrings.Any(valueRow.Contains))
				{
					FinishReceipt();
				}

				if (_receiptLines.Count == 0)
				{
					_receiptStart = DateTime.UtcNow;
				}

				_receiptLines.Add(valueRow);
				ReceiptEventReceived?.Invoke(new PosTerminalReceiptRowEvent(valueRow));

				// The ending row is kept inside the receipt it closes.
				if (_settings.ReceiptEndingSubstrings.Any(valueRow.Contains) || _receiptLines.Count == _maxReceiptLinesCount)
				{
					FinishReceipt();
				}
			}
		}

		_checkReceiptEnding.Start();
	}

	private void FinishReceipt()
	{
		string receiptText;
		DateTime receiptStart;

		// On this path the caller already holds the lock, and re-entry works because Monitor locks
		// are reentrant.
		lock (_receiptLock)
		{
			if (_receiptLines.Count == 0)
			{
				return;
			}

			receiptText = string.Join("\n", _receiptLines);
			receiptStart = _receiptStart;

			_receiptLines.Clear();
		}

		// When called from the timer, the event is raised after the lock is released.
		var posTerminalFinishedReceiptEvent = new PosTerminalFinishedReceiptEvent(receiptStart, receiptText);

		ReceiptEventReceived?.Invoke(posTerminalFinishedReceiptEvent);
	}

	private void OnCheckReceiptEndingElapsed(object sender, ElapsedEventArgs e)
	{
		FinishReceipt();
	}
}
