/*
 * Delegate signature taking a byte payload, a marker flag and elapsed milliseconds.
 */
using Basic.Data;

public delegate void DataChunkHandler(ByteDataChunk payload, bool isMarkerSet, double elapsedTimeMs);
