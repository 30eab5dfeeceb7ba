/*
 * Declares recording activity times as intervals, listing them, merging a synced interval back,
 * and round-tripping through bytes.
 */
using System;
using System.Collections.Generic;

internal interface ISyncIntervalTracker
{
	void RecordActivity(DateTime time);

	List<ISyncInterval> GetIntervals();

	void MergeInterval(ISyncInterval interval);

	byte[] SaveToBytes();

	void LoadFromBytes(byte[] data);
}
