/*
 * Declares a factory that, for a given duration, creates the ITimedScopeFactory used for timed
 * scopes.
 */
using System;

internal interface ISegmentFactory
{
	ITimedScopeFactory CreateSegment(Double duration);
}
