// The receive channel as the RtspClientBase2 clients name it is 006's built ChannelState (the same seven
// constructor arguments: RTP and RTCP interleaved channel, payload type, frame start bytes, key-frame flag, frame and
// raw-data callbacks).
global using ReceiveChannel = ChannelState;
