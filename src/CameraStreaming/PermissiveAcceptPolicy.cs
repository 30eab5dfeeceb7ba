/*
 * Accepts every packet, whatever its id or type.
 */
namespace CameraStreaming
{
    using StreamHelpers;

    public class PermissiveAcceptPolicy : AcceptPolicyBase
    {
        protected override bool IsAccepted(int id, int PacketType)
        {
            return true;
        }
    }
}
