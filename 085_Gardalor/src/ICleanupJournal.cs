/*
 * Contract tracking pending time ranges, the last check time, and a byte-array state.
 */
using System;
using System.Collections.Generic;

interface ICleanupJournal
{
	void SetLastCheck(DateTime time);
	List<ITimeRange> GetPendingFiles();
	void RemoveFile(ITimeRange file);
	byte[] GetState();
	void SetState(byte[] state);
}
