/*
 * Delegate type that tests a MediaDecoder and returns true or false.
 */
using Gardalor.RealTimeFrameProviding;
using Gardalor.IpDevices;

public delegate bool DecoderPredicate(MediaDecoder decoder);
