/*
 * Receives a payload, whether its marker bit is set, and the elapsed milliseconds.
 */
using Basic.Data;



public delegate void PayloadReceivedHandler(Basic.Data.ByteDataChunk payload, bool isMarkerSet, double elapsedTimeMs);
