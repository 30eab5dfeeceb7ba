/*
 * Sets up a digital-input alarm for devices with CGI endpoints. Input changes go through a
 * CgiDigitalInputsHelper that reports them via TriggerDigitalInputChanged, input numbering starts
 * at zero, and both paths sit under /cgi-bin.
 */
namespace CameraStreaming
{
    using Gardalor.RealTimeFrameProviding;
    using StreamHelpers; 

    internal class CgiPortDriver : DigitalInputAlarm
    {
        public CgiPortDriver(ConnectionParameters param, SubStreamParameters subParam) : base(param, subParam)
        {
            IOHelper = new CgiDigitalInputsHelper(TriggerDigitalInputChanged);
        }

        protected override int GetInputIndexBase()
        {
            return 0;
        }

        public override string GetIoPortPath()
        {
            return "/cgi-bin/port.cgi";
        }

        public override string GetCgiRootPath()
        {
            return "/cgi-bin";
        }
    }
}
