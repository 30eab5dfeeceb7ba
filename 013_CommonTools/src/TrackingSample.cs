/*
 * Plain mutable struct for one tracking sample: timestamp, confidence, validity flag and object
 * Guid.
 */
using System;
using System.Runtime.InteropServices;

public struct TrackingSample
{
	public DateTime Timestamp;

	public double Confidence;

	public bool IsValid;

	public Guid ObjectId;
}
