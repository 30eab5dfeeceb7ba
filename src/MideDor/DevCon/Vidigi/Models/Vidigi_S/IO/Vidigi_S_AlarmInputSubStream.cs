using Gardalor.RealTimeFrameProviding;
using MideDor.DevCon.Axis.Models.Axis_MxxxPxxxQxxxCam.IO;

namespace MideDor.DevCon.Vidigi.Models.Vidigi_S.IO
{
    /// <summary>
    /// The ViDigi S series' inputs (ViDigiPlugin's inputs stream). The S series answers the Axis I/O requests under
    /// "/cgi-bin" (its outputs controller VidigiControlStreamProvider and its audio sender VidigiCgiSubStreamProvider
    /// change only that path), so it polls the port page its outputs controller asks, for the inputs DI1 and DI2,
    /// and hands the "portN=V" answer to the Axis helper.
    /// </summary>
    internal class Vidigi_S_AlarmInputSubStream : Axis_MPQ_IOSubStream
    {
        protected override string InputsStatePath => "/cgi-bin?check=1,2";

        public Vidigi_S_AlarmInputSubStream(ConnectionParameters conParams, SubStreamParameters subParams)
            : base(conParams, subParams)
        {
        }
    }
}
