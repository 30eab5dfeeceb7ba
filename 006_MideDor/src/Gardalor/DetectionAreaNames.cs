// DetectionArea3, the motion area the 006 detection helpers and streams hold (DetectionBaseHelper<TData, DetectionArea3>,
// 10 files), is 003's IAlarmArea: the same nine-argument constructor (index, left, top, right/width, bottom/height,
// two scales, sensitivity 50, sizes given) and the default full-frame one; DetectionBaseHelper's _ProcessDetectionData
// takes IAlarmArea, which the helpers override with DetectionArea3 (README, part dev24x).
global using DetectionArea3 = IAlarmArea;
