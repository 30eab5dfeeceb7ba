// Stand-in for the HASP dongle's session type: no HASP key is present on this machine, so no session is
// ever opened (the server's HASP calls report key number 0 and give no session).
namespace Aladdin.HASP
{
    /// <summary>An open session with a HASP key; none exists here.</summary>
    public sealed class Hasp
    {
    }
}
