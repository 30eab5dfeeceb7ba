using System.Collections.Generic;
using System.Threading;
using Gardalor.RealTimeFrameProviding;

namespace MideDor.DevCon.Web2IpCam.IO
{
    /// <summary>
    /// The virtual camera's digital inputs: their states (a list, one per input) asked each second over JSON-RPC and handed
    /// to <see cref="Web2IpCam_IOHelper"/>, which reports each change.
    /// </summary>
    public class Web2IpCam_DigitalInputsSubStream : CameraStreamBase
    {
        protected virtual string Method => "getDigitalInputs";
        private Web2IpCam_IOHelper ioHelper;

        public Web2IpCam_DigitalInputsSubStream(ConnectionParameters conParams, SubStreamParameters subParams) : base(conParams, subParams)
        {
        }

        protected override bool OpenStream(CancellationToken token)
        {
            ioHelper = new Web2IpCam_IOHelper(OnInputSignalLevelChanged);
            return true;
        }

        protected override void ClearSources()
        {
        }

        protected override void PlaybackLoop(CancellationToken token)
        {
            while (!token.IsCancellationRequested)
            {
                ioHelper.ProcessAlarmInData(Web2IpCam_JsonRpcClient.Call(conParams, Method).ToObject<List<int>>());
                token.WaitHandle.WaitOne(1000);
            }
        }
    }
}
