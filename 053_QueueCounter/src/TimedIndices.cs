/*
 * Value type pairing one timestamp with an array of integer indices.
 */
using System;

public struct TimedIndices {
    public System.DateTime Timestamp;
    public int[] Indices;
}
