using Basic.Protocols.RtspRtp.Rtsp;

// The class as it stands at the end of MACROSCOPAlarmInputSubStream.cs, a file that cannot be built yet (its
// RtspSubstreamBase needs CameraStreamBase); RtspConnectionBase and RtspHttpTunnelClient call it.
public static class AuthenticationTypeExtensions
{
    public static bool IsDigestAuthentication(this AuthenticationType authenticationType)
    {
        return authenticationType == AuthenticationType.DigestNoneQop
            || authenticationType == AuthenticationType.DigestAuthQop
            || authenticationType == AuthenticationType.DigestAuthIntQop;
    }
}
