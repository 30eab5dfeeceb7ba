/*
 * Store of timestamped detections: a timestamp and a count, reading, adding, removing and updating
 * detections, an index lookup by time, and reading a range by time, offset and count.
 */
using System;
using System.Collections.Generic;

public interface ITrajectoryStore
{
	DateTime GetTimestamp();

	int GetCount();

	IEnumerable<IDetectedObject> GetDetections();

	void AddObjects(IEnumerable<ITimestampedDetection> detections);

	void RemoveObjects(IEnumerable<ITimestampedDetection> detections);

	void UpdateDetections(IEnumerable<IDetectedObject> objects);

	int GetIndexAt(DateTime time);

	IEnumerable<ITimestampedDetection> GetObjectsInRange(DateTime time, int offset, int count);
}
