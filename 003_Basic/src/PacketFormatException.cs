/*
 * Thrown when RTP/HEVC packet data is truncated or has an illegal layout.
 */
using System;

internal class PacketFormatException : Exception
{
    public PacketFormatException() { }
    public PacketFormatException(string message) : base(message) { }
}
