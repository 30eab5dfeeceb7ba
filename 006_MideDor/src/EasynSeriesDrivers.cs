using System;

// The Easyn F series' PTZ (EasynDevicePlugin). No file gives these cameras' own requests; their types register like the H3
// series, whose PTZ is the hi3510 ptzctrl.cgi (Hi3510PtzController). (The F, F1 and H series' streams are the H3 series'
// HttpLivestreamProvider itself, aliased in EasynDevicePlugin.cs.)

/// <summary>The F series' PTZ; the channel's id is not used.</summary>
public class FSeriesConnection : Hi3510PtzController
{
    public FSeriesConnection(string address, string login, string password, Guid channelId) : base(address, login, password)
    {
    }
}
