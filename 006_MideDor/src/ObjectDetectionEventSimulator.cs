/*
 * Simulates object-detection analytics by sending face, person and plate detections, followed by
 * vehicle detections for five vehicle types, with no stream opened. Eight events go out per cycle,
 * 500 ms apart, and the cycle closes with a two-second pause, about 5.5 s in total.
 */
using Gardalor.RealTimeFrameProviding;
using System.Threading;
using Basic.Data;
using Basic.Device.Analysts.ObjectDetection;
using Basic.Device.Analysts.ObjectDetection.Events;

class ObjectDetectionEventSimulator : CameraStreamBase
{
    public ObjectDetectionEventSimulator(ConnectionParameters conParams, SubStreamParameters subParams) 
        : base(conParams, subParams)
    {
    }

    protected override bool OpenStream(CancellationToken token)
    {
        return true;
    }

    protected override void ClearSources()
    {
    }

    protected override void PlaybackLoop(CancellationToken token)
    {
        while (!isRunning && !token.IsCancellationRequested)
        {
            SendCameraBuiltInAnalystEvent(new CameraBuiltInFaceDetectionEvent());
            Thread.Sleep(500);
            SendCameraBuiltInAnalystEvent(new CameraBuiltInPersonDetectionEvent());
            Thread.Sleep(500);
            SendCameraBuiltInAnalystEvent(new CameraBuiltInPlateDetectionEvent());
            Thread.Sleep(500);
            // The vehicle events differ only in type: car, truck, bus, other and motorcycle.
            SendCameraBuiltInAnalystEvent(new CameraBuiltInVehicleDetectionEvent(ObjectDetectionVehicleType.Car));
            Thread.Sleep(500);
            SendCameraBuiltInAnalystEvent(new CameraBuiltInVehicleDetectionEvent(ObjectDetectionVehicleType.Truck));
            Thread.Sleep(500);
            SendCameraBuiltInAnalystEvent(new CameraBuiltInVehicleDetectionEvent(ObjectDetectionVehicleType.Bus));
            Thread.Sleep(500);
            SendCameraBuiltInAnalystEvent(new CameraBuiltInVehicleDetectionEvent(ObjectDetectionVehicleType.Other));
            Thread.Sleep(500);
            SendCameraBuiltInAnalystEvent(new CameraBuiltInVehicleDetectionEvent(ObjectDetectionVehicleType.Motorcycle));

            // No 500 ms sleep follows the motorcycle event; this two-second pause takes its place
            // before the next cycle's face event.
            Thread.Sleep(2 * 1000);
        }
    }
}
