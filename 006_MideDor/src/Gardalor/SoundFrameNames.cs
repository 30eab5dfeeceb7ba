// The sound frame assembler the 006 streams make on their memory manager (SoundFrameAssembler, SoundDepacketizer,
// AudioFrameAssembler, SoundFrameHelper, RtpSoundStreamToFrameProvider: an event for each sound frame, a push of a chunk
// with its codec) is 003's AudioFrameDispatcher, and the codec handed to it (IAudioFormat) is 003's CodecBase: G.726 made
// of its bit rate, bit order and sample rate (TimedAudioFormat) is G726Codec, G.711 mu-law made of nothing
// (BasicSoundFormat) is G711UCodec; each file uses their member names (README).
global using SoundFrameAssembler = AudioFrameDispatcher;
global using SoundDepacketizer = AudioFrameDispatcher;
global using AudioFrameAssembler = AudioFrameDispatcher;
global using SoundFrameHelper = AudioFrameDispatcher;
global using RtpSoundStreamToFrameProvider = AudioFrameDispatcher;
global using IAudioFormat = CodecBase;
global using TimedAudioFormat = G726Codec;
global using BasicSoundFormat = G711UCodec;
