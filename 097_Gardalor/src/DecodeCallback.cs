/*
 * Declares a delegate type that receives a decoder and returns a decoding status.
 */
using QuabeTec.Decoders.Video.Common;

public delegate DecodeStatus DecodeCallback(DecoderBase decoder);
