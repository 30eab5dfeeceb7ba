/*
 * Drives a relay output through SetGPIO.cgi GET requests. Reinitialization sets device output 1 to
 * 0 and marks impulse mode unsupported. SetOutput sends a request only for logical port 0, which
 * maps to device output 1, and ignores every other port number.
 */
namespace CameraStreaming
{
    using StreamHelpers;
    using Gardalor.RealTimeFrameProviding;

    public class GpioRelayOutput : DigitalOutputsControllerBase
    {
        public GpioRelayOutput(ConnectionParameters address) : base(address)
        {
        }


        public override void Reinitialization()
        {
            HttpDeviceHelper.SendRequest(Credential, string.Format("http://{0}/SetGPIO.cgi?Out{1}STA={2}", Address, 1, 0));
            Capabilities.ImpulseModeSupports = false;
        }

        public override void SetOutput(int portNumber, int value)
        {
            if (portNumber == 0)
            {
                HttpDeviceHelper.SendRequest(Credential, string.Format("http://{0}/SetGPIO.cgi?Out{1}STA={2}", Address, ToDevicePortNumber(portNumber), value));
            }
        }

        private int ToDevicePortNumber(int port)
        {
            return port + 1;
        }
    }
}
