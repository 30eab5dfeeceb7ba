// AudioBuffer, as the 006 sound senders name it (`new AudioBuffer(chunk length, 1000)`: sound frames in, whole chunks of
// that length out, a read waiting up to the timeout), is 003's SoundFrameQueue (AddSoundFrame/NextChunk).
global using AudioBuffer = SoundFrameQueue;
