/*
 * Holds in, out and total counts taken at one timestamp.
 */
using System;

public struct CountSnapshot
{
    public DateTime Timestamp;
    public Int64 InCount;
    public Int64 OutCount;
    public Int64 TotalCount;
}
