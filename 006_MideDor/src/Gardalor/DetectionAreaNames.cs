// DetectionArea3, the motion area the 006 detection helpers and streams hold (DetectionBaseHelper<TData, DetectionArea3>,
// 10 files), is 003's IAlarmArea: the same nine-argument constructor (index, left, top, right/width, bottom/height,
// two scales, sensitivity 50, sizes given) and the default full-frame one; DetectionBaseHelper's _ProcessDetectionData
// takes IAlarmArea, which the helpers override with DetectionArea3 (README).
global using DetectionArea3 = IAlarmArea;

// SurveonMotionDetectionHelper, the CAM-1320's built-in motion detection (its stream readers hand it each detection unit of
// the video, H.264 SEI or MPEG-4 user data; SurveonMotionStreamFactory, the CAM-1320 drivers, SyleBex_DetectionHelper), is
// 006's MotionDetectionHelper3: the same constructor (parameters, motion and no-motion callbacks, no area updating) on
// DetectionBaseHelper<ByteDataChunk, IAlarmArea>, a unit's byte 20 not 0 = motion (README).
global using SurveonMotionDetectionHelper = CameraStreaming.MotionDetectionHelper3;
