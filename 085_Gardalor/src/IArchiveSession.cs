/*
 * Holds a timestamp, pending time-range records and a byte payload per session.
 */
using System;
using System.Collections.Generic;

internal interface IArchiveSession
{
	void SetTimestamp(DateTime timestamp);

	List<ITimeRange> GetPendingRecords();

	void AddRecord(ITimeRange record);

	byte[] GetPayload();

	void SetPayload(byte[] payload);
}
