/*
 * Bosch stream source that reuses the generic CGI streaming logic but sets the Bosch admin CGI
 * paths at construction.
 */
using Gardalor.RealTimeFrameProviding;

namespace CameraStreaming
{
    public class BoschStreamSource : CgiStreamSource
    {
        public BoschStreamSource(ConnectionParameters connectionParameters, SubStreamParameters subStreamParameters)
            : base(connectionParameters, subStreamParameters)
        {
            CgiSettings = new BoschCgiEndpoints();
        }
    }
}
