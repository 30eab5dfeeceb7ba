// The frame sources the 006 stream bases make on their memory manager: VideoFrameSource (a video payload with its
// frame-end flag and codec in, a RawVideoFrame delegate out) is 003's VideoStreamDecoder, as FrameAssembler3 is;
// SoundFrameSource (a sound payload with its codec in, a RawSoundFrame delegate out) is 003's AudioFrameDispatcher, as
// SoundFrameAssembler is; the sound codec they are handed and that the Axis/EverFocus/MicroDigital helpers make
// (AudioCodec: G711UCodec, G726Codec, AAC, PCM) is 003's CodecBase; each file uses their member names (README).
global using VideoFrameSource = VideoStreamDecoder;
global using SoundFrameSource = AudioFrameDispatcher;
global using AudioCodec = CodecBase;
