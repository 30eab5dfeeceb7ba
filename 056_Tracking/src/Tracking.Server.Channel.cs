/*
 * Wraps one native tracker channel handle and holds that channel's settings. It sends the settings
 * to the native side lazily, on the first frame after they change. Each frame and its result
 * object pass through TrackerInterop, and ResultReady is raised with the filled result. Settings
 * are applied in ProcessImage because the parameter conversion needs the frame width and height
 * from DetectionInfo.
 */
using System;
using Gardalor.Analysis;
using Gardalor.Analysis.TrackerNS;

public class TrackerChannel
{
    IntPtr ChannelHandle;
    ChannelSettings _Settings;
    /// <summary>
    /// Stays false until ProcessImage has sent the current _Settings to the native channel;
    /// SetSettings clears it again.
    /// </summary>
    bool SettingsApplied;

    readonly TrackerType trackerType;

    public const int UnsetValue = -1;

    public event
        ResultCallback ResultReady;

    public TrackerChannel(ChannelSettings settings,IntPtr channelHandle, TrackerType type)
    {
        ChannelHandle = channelHandle;
        PrevResult = null;

        trackerType = type;
        
        SetSettings(settings);
    }

    private static float Clamp2zero1(float value)
    {
        if (value < 0)
            return 0;
        else if (value > 1)
            return 1;
        return value;
    }

    /// <summary>
    /// For the alarm-system type with exactly one alert, sets the object size limits from that
    /// alert: half its size as minimum and 1.2 times as maximum, each clamped to [0,1]. For
    /// example, width 0.4 gives 0.2 and 0.48, and 0.9 gives 0.45 and 1.08, clamped to 1. The change
    /// is written into the shared settings object that GetSettings returns.
    /// </summary>
    private void CheckAndModifySettingsForAlarmSystem()
    {
        if(trackerType != TrackerType.AlarmSystem_v1)
        {
            return; //not an alram system
        }

        if (_Settings == null || _Settings.Alerts == null)
            return;
        if (_Settings.Alerts.Count != 1)
            return;
        AlertSettings alert = _Settings.Alerts[0];
        _Settings.MinIxObjWidth = Clamp2zero1(alert.ObjWidth_PC /2); //HACK.
        _Settings.MinIxObjHeight = Clamp2zero1(alert.ObjHeight_PC /2);
        _Settings.MaxIxObjWidth = Clamp2zero1(alert.ObjWidth_PC *1.2f);
        _Settings.MaxIxObjHeight = Clamp2zero1(alert.ObjHeight_PC *1.2f);
    }

    public void ProcessImage(RecogResult res, ref DetectionInfo info)
    {
        long time = info.timeStamp;
        // A null result is replaced by an empty one stamped with the frame time, so PrevResult and
        // ResultReady always receive an object.
        if (res == null)
        {
            res = new RecogResult(0, time);
        }
        if (!SettingsApplied)
        {
            CheckAndModifySettingsForAlarmSystem();
            //set params to the channel.
            var par = ChannelParamBuilder.GetWrapper(_Settings, info.width, info.height, trackerType);
            TrackerInterop.SetParams(ref ChannelHandle, par);
            SettingsApplied = true;

        }
        bool needAllTracksOnRt = trackerType == TrackerType.AlarmSystem_v1; //HACK
        TrackerInterop.ProcessImage(ref ChannelHandle, ref info, time, res, false, needAllTracksOnRt);
        PrevResult = res;
        if (ResultReady != null)
            ResultReady(res);
    }

    public void SetSettings(ChannelSettings settings)
    {
        SettingsApplied = false;
        _Settings = settings;
    }
    
    public ChannelSettings GetSettings()
    {
        return _Settings;
    }

    public ChannelBackParams GetBackParam(int pyrNo)
    {
        ChannelBackParams par = new ChannelBackParams();
        par.pyrNo = pyrNo;
        RcoreNativeMethods.f23(ref ChannelHandle, ref par);
        return par;
    }

    public RecogResult PrevResult
    {
        get;
        private set;
    }

    public unsafe void ResetDetectionZone()
    {
        if (ChannelHandle != IntPtr.Zero)
        {
            RcoreNativeMethods.f15(ref ChannelHandle);
            MDZoneInfo info = new MDZoneInfo();
            byte[] data = new byte[] { 1 };
            info.mapHeight = 1;
            info.mapWidth = 1;
            fixed (byte* bytePtr = data)
            {
                info.map = bytePtr;
                RcoreNativeMethods.f14(ref ChannelHandle, ref info);
            }
        }
    }
}
