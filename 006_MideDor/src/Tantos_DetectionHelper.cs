// The camera motion-detection helper as 006's Brickcom streams name it (created on the camera's metadata with the motion
// and no-motion callbacks, Initialize / ProcessDetectionData / FreeResources): 003's OnvifDetectionHelper.
global using Tantos_DetectionHelper = Basic.Device.Alarm.Detection.OnvifDetectionHelper;
