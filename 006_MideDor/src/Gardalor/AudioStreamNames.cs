// AudioStreamBase, as the 006 talk-back streams name the base of the sound they send to a camera, is 003's
// SoundQueueStreamBase (a CameraStreamBase with the two-parameter constructor whose loop hands each queued sound frame
// to the stream's send hook); each file uses its names for the open/stop/send hooks (README).
global using AudioStreamBase = SoundQueueStreamBase;
