// The VDG stream client of 006's HTTP VDG streams (VdgStreamReceiver: the credentials, address, port, stream URL, narrow
// flag, VdgStreamType and video channel ids; Connect, a stop, and StartReceiving with four packet handlers and the stop
// token) is 006's built VdgClient: the same GET of the stream URL with Basic credentials, the same 20-byte packet header
// and the same channel ids (video ids, 5 sound, 0 and 6 the others); its stop is Cancel, its handlers take each packet's
// payload as bytes and its VdgStreamType is the Caldabex one (the same four members as the Vidigi one), under whose names
// each file uses them. The sound header those streams read (ExtendedFrameHeader, made of a packet's buffer, offset and
// length: Contrast the codec, Temperature the rate code, Exposure and Sharpness handed to the PCM/IMA formats where the
// built VdgStreamProvider hands Channels and BitsPerSample) is 006's built AudioPacketHeader2 (CodecType, AudioRate,
// Channels, BitsPerSample), whose member names each file uses.
global using VdgStreamReceiver = VdgClient;
global using ExtendedFrameHeader = AudioPacketHeader2;
