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
