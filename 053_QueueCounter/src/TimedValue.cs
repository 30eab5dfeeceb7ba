/*
 * Value type pairing one timestamp with a single double value.
 */
using System;

public struct TimedValue {
    public System.DateTime Timestamp;
    public double Value;
}
