// The class RtspConnectionBase and RtspHttpTunnelClient call; the left-out MACROSCOPAlarmInputSubStream.cs's
// RtspSubstreamBase still waits (RtspStreamSettings/RtpChannelType version).
using Basic.Protocols.RtspRtp.Rtsp;

public static class AuthenticationTypeExtensions
{
    public static bool IsDigestAuthentication(this AuthenticationType authenticationType)
    {
        return authenticationType == AuthenticationType.DigestNoneQop
            || authenticationType == AuthenticationType.DigestAuthQop
            || authenticationType == AuthenticationType.DigestAuthIntQop;
    }
}
