/*
 * Concrete V-Series stream that relies on TorvizoStreamBase for all protocol work and only sets a
 * default port.
 */
using Gardalor.RealTimeFrameProviding;

namespace MideDor.DevCon.Torvizo.Models.V_Series
{
    public class TorvizoStream : TorvizoStreamBase
    {
        public TorvizoStream(ConnectionParameters conParams, SubStreamParameters[] subParams) : base(conParams, subParams)
        {
        }

        protected override bool OpenConnection()
        {
            // The default must be set before base.OpenConnection connects.
            this.SetDefaultPort(80);
            return base.OpenConnection();
        }
    }
}
