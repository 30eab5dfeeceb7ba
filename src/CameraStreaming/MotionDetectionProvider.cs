/*
 * Receives motion detection data from a camera over a long-lived CGI HTTP connection and hands it
 * to a helper that raises motion-detected and motion-stopped events. OpenStream first queries
 * Motion.MaxCnt to learn how many motion windows exist, builds a detection URL listing every
 * window group, creates the helper, and then starts the CGI client. CreateStreamDescriptor wraps
 * that client's stream, so it depends on OpenStream having run. PlaybackLoop decodes each segment
 * as ASCII and feeds it to the helper until cancellation. ClearSources stops the client and frees
 * the helper.
 */
using Basic.Device.Video.Decoding;
using Gardalor.RealTimeFrameProviding;
using StreamHelpers;
using System.Text.RegularExpressions;
using Basic.Device.Video;
using Basic.Device.Primary;
using System.Text;
using Basic.Device.Misc;
using Basic.Device.Analysts;
using Basic.Device.Alarm.Detection;
using Basic.Infrastructure.Serialization.Device;
using Basic.Device.Motion;
using Basic.Collections;
using System.Threading;
using Basic.Parsing.StreamReaderProviding;
using Basic.Parsing.TransportLevel.Pattern;

namespace CameraStreaming
{
    internal class MotionDetectionProvider : LegacyHttpCameraStream
    {
        private CgiClient _cgiClient;
        private DetectionBaseHelper<string, IAlarmArea> _detectionHelper;
        private int _maxMotionWindows = 10;
        public MotionDetectionProvider(ConnectionParameters connectionParameters, SubStreamParameters subStreamParameters)
            : base(connectionParameters, subStreamParameters)
        {
        }
        /// <summary>
        /// Virtual, so a derived provider can substitute its own helper. The default wires the
        /// motion callbacks to RaiseMotionDetected and RaiseMotionStopped.
        /// </summary>
        protected virtual DetectionBaseHelper<string, IAlarmArea> CreateDetectionHelper()
        {
            return new MotionDetectionHelper(DeviceSettings, RaiseMotionDetected, RaiseMotionStopped);
        }
        protected override bool OpenStream(CancellationToken cancellationToken)
        {
            SetDefaultPort( 80 );
            string paramUrl = string.Format( "http://{0}:{1}{2}" , Host , Port , "/cgi-bin/admin/param?action=list&group=Motion.MaxCnt" );
            string paramResponse = StreamHelpers.HttpHelper.GetString( Credentials , paramUrl , false , true , null , "\r\n" , false , 15000 );
            _maxMotionWindows = Basic.ConvertHelper.StringToInt( Regex.Match( paramResponse , "(?<=MaxCnt=)(\\d+)" ).ToString() , 10 );
            string text = "/cgi-bin/admin/detection?type=motion&group=0";
            // Group 0 is already in the URL, so windows 1 to MaxCnt-1 are appended. MaxCnt 4
            // yields group=0,1,2,3, and a MaxCnt of 1 or less leaves group=0 alone.
            for (int i = 1; i < _maxMotionWindows; i++)
            {
                text = text + "," + i.ToString();
            }
            _detectionHelper = CreateDetectionHelper();
            _detectionHelper.Initialize();
            _cgiClient = new CgiClient(Host, Port, text, Credentials, 
                ConnectionInfoProvider.GetConnectionInfo( DeviceSettings ), null, GetReadTimeout());
            _cgiClient.Start();
            return true;
        }
        protected override void ClearSources()
        {
            // Each source is set to null after release, so a second call does nothing.
            if (_cgiClient != null )
            {
                _cgiClient.Stop();
                _cgiClient = null;
            }
            if (_detectionHelper != null)
            {
                _detectionHelper.FreeResources();
                _detectionHelper = null;
            }
        }
        protected override void PlaybackLoop(CancellationToken cancellationToken)
        {
            FrameSource2 source = ObjectCaster.As<FrameSource2>(FrameSource);
            while (!cancellationToken.IsCancellationRequested)
            {
                Basic.Data.ByteDataChunk segment = source.ReadSegment(cancellationToken);
                // Each segment is cast to BufferSegment<byte>, and a segment of any other type
                // throws InvalidCastException.
                string text = Encoding.ASCII.GetString(((BufferSegment<byte>)segment).GetBuffer(), ((BufferSegment<byte>)segment).GetOffset(), ((BufferSegment<byte>)segment).GetCount());
                _detectionHelper.ProcessDetectionData(text);
            }
        }
        protected override IFrameSource CreateStreamDescriptor()
        {
            return new StreamPacketSource(_cgiClient.GetStream(), AppSettings.BufferSize, AppSettings.BufferSize, IncomingBorder.JpegTransfer);
        }
    }
}
