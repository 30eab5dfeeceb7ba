/*
 * Simulates a camera's access-control analytics by sending a fixed, repeating sequence of
 * face-recognition and skin-temperature events. It reports its analyst configuration as ready
 * without fetching anything and has no setup step. Two event objects are built once and then
 * changed before each send, so a field set in one step stays set until a later step overwrites it.
 * Each send is followed by a ten-second sleep, giving eight events per cycle of about eighty
 * seconds.
 */
using System.Threading;
using Gardalor.RealTimeFrameProviding;
using Basic.Data;
using Basic.Device.Analysts.AccessControl;


public class AccessControlEventSimulator : FrameProviderBase2
{
    public AccessControlEventSimulator(ConnectionParameters conParams, SubStreamParameters subParams) 
        : base(conParams, subParams)
    {
    }

    protected override bool _GetAnalystConfig(CancellationToken token)
    {
        return true;
    }

    protected override void OnSetup()
    {
        
    }

    protected override void _GetAnalystEvents(CancellationToken token)
    {
        // Both instances are reused for every send. Their initial type is replaced before the
        // first send, and the thermal event carries empty identity strings.
        var faceEvent = new CameraBuiltInAccessControlEvent(AccessControlEventType.Unknown, "1", "John Smith", "normal", "123",
            AccessControlCombinedAuthenticationMode.None, AccessControlCombinedAuthenticationFailureReason.None);
        var thermalEvent = new CameraBuiltInAccessControlEvent(AccessControlEventType.Unknown, "", "", "", "",
            AccessControlCombinedAuthenticationMode.None, AccessControlCombinedAuthenticationFailureReason.None);
        // The exit condition is tested only at the top of a cycle, and Thread.Sleep ignores the
        // token, so stopping can take up to a full eighty-second cycle.
        while (!_appClosed && !token.IsCancellationRequested)
        {
            // The combined mode, and for the thermal event the failure reason, are reset here
            // because the last step of the previous cycle left them at Pincode and InvalidMask.
            faceEvent.EventType = AccessControlEventType.FaceRecognition;
            faceEvent.CombinedAuthenticationMode = AccessControlCombinedAuthenticationMode.None;
            SendCameraBuiltInAnalystEvent(faceEvent);
            Thread.Sleep(10 * 1000);
                thermalEvent.EventType = AccessControlEventType.SkinTemperature;
            thermalEvent.CombinedAuthenticationMode = AccessControlCombinedAuthenticationMode.None;
            thermalEvent.CombinedAuthenticationFailureReason = AccessControlCombinedAuthenticationFailureReason.None;
            SendCameraBuiltInAnalystEvent(thermalEvent);
            Thread.Sleep(10 * 1000);

            faceEvent.EventType = AccessControlEventType.FaceRecognitionSucceeded;
            SendCameraBuiltInAnalystEvent(faceEvent);
            Thread.Sleep(10 * 1000);
                thermalEvent.EventType = AccessControlEventType.SkinTemperatureSucceeded;
            SendCameraBuiltInAnalystEvent(thermalEvent);
            Thread.Sleep(10 * 1000);

            faceEvent.EventType = AccessControlEventType.FaceRecognitionFailed;
            SendCameraBuiltInAnalystEvent(faceEvent);
            Thread.Sleep(10 * 1000);
                thermalEvent.EventType = AccessControlEventType.SkinTemperatureFailed;
            SendCameraBuiltInAnalystEvent(thermalEvent);
            Thread.Sleep(10 * 1000);

            // This repeats the failed type from the step before, now paired with the PIN-code
            // combined mode; the thermal failure below also adds a mask failure reason.
            faceEvent.EventType = AccessControlEventType.FaceRecognitionFailed;
            faceEvent.CombinedAuthenticationMode = AccessControlCombinedAuthenticationMode.Pincode;
            SendCameraBuiltInAnalystEvent(faceEvent);
            Thread.Sleep(10 * 1000);
                thermalEvent.EventType = AccessControlEventType.SkinTemperatureFailed;
            thermalEvent.CombinedAuthenticationMode = AccessControlCombinedAuthenticationMode.Pincode;
            thermalEvent.CombinedAuthenticationFailureReason = AccessControlCombinedAuthenticationFailureReason.InvalidMask;
            SendCameraBuiltInAnalystEvent(thermalEvent);
            Thread.Sleep(10 * 1000);
        }
    }
}
