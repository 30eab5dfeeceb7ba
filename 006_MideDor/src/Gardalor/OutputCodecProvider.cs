// OutputCodecProvider, as the EverFocus plug-in and its sound sender (AudioTransmitStream) name it (GetOutputCodec(conParams):
// the codec the camera's audio settings select for the sound sent to it), is the built CameraHelper
// (MideDor.MediaStreamService.cs), which reads that setting from the camera (the same member and argument).
global using OutputCodecProvider = CameraHelper;
