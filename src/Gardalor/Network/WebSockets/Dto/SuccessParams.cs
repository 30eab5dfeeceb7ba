using System;

namespace Gardalor.Network.WebSockets.Dto
{
    /// <summary>
    /// The parameters of a success message; the answers that carry data derive from it.
    /// </summary>
    [Serializable]
    public class SuccessParams
    {
    }
}
