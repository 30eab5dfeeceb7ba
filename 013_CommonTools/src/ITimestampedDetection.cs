/*
 * Pairs a detected object with a DateTime timestamp.
 */
using System;

public interface ITimestampedDetection
{
	IDetectedObject Detection { get; }

	DateTime Timestamp { get; }
}
