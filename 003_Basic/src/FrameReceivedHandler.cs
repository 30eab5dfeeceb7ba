/*
 * Callback taking a payload chunk, a marker flag and elapsed milliseconds.
 */
using Basic.Data;

public delegate void FrameReceivedHandler(ByteDataChunk payload, bool isMarkerSet, double elapsedTimeMs);
