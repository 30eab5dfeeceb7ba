/*
 * Declares a read-only time span given by its start and end times.
 */
using System;

internal interface ISyncInterval
{
	DateTime End { get; }

	DateTime Start { get; }
}
