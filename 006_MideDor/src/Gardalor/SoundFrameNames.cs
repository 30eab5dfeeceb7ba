// The sound frame assembler the 006 streams make on their memory manager (SoundFrameAssembler, SoundDepacketizer,
// AudioFrameAssembler, SoundFrameHelper: an event for each sound frame, a push of a chunk with its codec) is 003's
// AudioFrameDispatcher, and the codec handed to it (IAudioFormat) is 003's CodecBase; each file's member names are
// renamed in it (README, part dev24n).
global using SoundFrameAssembler = AudioFrameDispatcher;
global using SoundDepacketizer = AudioFrameDispatcher;
global using AudioFrameAssembler = AudioFrameDispatcher;
global using SoundFrameHelper = AudioFrameDispatcher;
global using IAudioFormat = CodecBase;
