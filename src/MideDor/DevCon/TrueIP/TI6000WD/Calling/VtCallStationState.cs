using System.Linq;

namespace MideDor.DevCon.TrueIP.TI6000WD.Calling
{
    /// <summary>
    /// Call states of VTS station.
    /// </summary>
    public enum VtCallStationState
    {
        /// <summary>
        /// VTS doesn't connect to  VTO station.
        /// </summary>
        Unregistered,
        /// <summary>
        /// VTS is waiting for call from VTO station.
        /// </summary>
        WaitingForCall,
        /// <summary>
        /// VTS call VTO station.
        /// </summary>
        Calling,
        /// <summary>
        /// VTS has call to VTO station.
        /// </summary>
        Conversation,
    }
}
