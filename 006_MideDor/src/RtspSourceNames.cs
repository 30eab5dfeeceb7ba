// The names the RtspStreamClient sources (RtspSourcePlain, RtspSourceWithInit, RtspSourceWithMetadata) and their session
// parser RtspResponseParser use, joined to the built classes that do that work: RtpChannelReceiver = CameraStreaming's
// StreamChannel (the per-channel receiver the interleaved reader routes to: the same constructor of channel, RTCP channel,
// payload type, start code, prefix-once flag, frame and extension callbacks), RtspMessageHelper = 003's TextParser (the
// same GetFieldValue(text, key, startChars, endChars), as StringFieldParser).
global using RtpChannelReceiver = CameraStreaming.StreamChannel;
global using RtspMessageHelper = TextParser;
