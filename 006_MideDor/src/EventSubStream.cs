/*
 * Reads the camera's HTTP event stream and turns sensor events into input signal pulses.
 * OpenStream points the base stream at /cnb-cgi/event.cgi on the host and port taken from the
 * address, using port 80 when none is given, with a 16-second timeout. PlaybackLoop then reads
 * CRLF-bounded frames, and each frame containing "sensor" goes to HandleSensorEvent. When that
 * event's on field is 1, HandleSensorEvent raises the sensor's input level to 1, waits three
 * seconds and drops it back to 0. Any read error is logged and rethrown, ending the loop.
 */
using System;
using System.Threading;

using Gardalor;
using Gardalor.RealTimeFrameProviding;

using Basic.Device.CameraService;
using Basic.Utils;
using Basic.Utils.Network;

using System.Text;

using MideDor.DevCon.CNB.Basic.Parser;


public class EventSubStream : LegacyHttpCameraStream
{
    public EventSubStream(ConnectionParameters conParams, SubStreamParameters subParams)
        : base(conParams, subParams)
    {
    }

    protected override bool OpenStream(CancellationToken cancelToken)
    {
        ipAddress = NetworkAddressHelper.GetAddressPart(conParams.Address, AddressPart.Host, conParams.Address);
        // int.Parse throws FormatException if the port part of the address is not numeric, so
        // OpenStream fails instead of falling back to 80.
        port = int.Parse(NetworkAddressHelper.GetAddressPart(conParams.Address, AddressPart.Port, "80"));
        auxiliaryText = "/cnb-cgi/event.cgi";

        auxiliaryLabel = String.Format("http://{0}:{1}{2}", ipAddress, port, auxiliaryText);

        timeoutMs = 16000;

        return base.OpenStream(cancelToken);
    }

    protected override void ClearSources()
    {
        base.ClearSources();
    }

    protected override void PlaybackLoop(CancellationToken cancelToken)
    {
        byte[] byteEndOfResponse = Encoding.UTF8.GetBytes("\r\n");
        BoundaryFrameReader reader = new BoundaryFrameReader(
                stream, byteEndOfResponse, byteEndOfResponse, MideDor.DevCon.Sanyo.Basic.Parser.IncomingBorder.First);

        while (!cancelToken.IsCancellationRequested)
        {
            try
            {
                byte[] respBuff = reader.ReadFrame();

                // An empty frame is thrown as an error, which the catch below logs and passes on,
                // ending the read loop.
                if (respBuff == null || respBuff.Length == 0)
                {
                    throw new SubStreamException("IO_SubStream. Парсер возвратил пустой массив.");
                }

                string message = Encoding.UTF8.GetString(respBuff);

                if (message.Contains("sensor"))
                {
                    HandleSensorEvent(message);
                }
            }
            catch (Exception ex)
            {
                Logger.Log("Ошибка чтения потока событий. " + ex.Message);
                throw;
            }

        }
    }

    protected string GetExtraPath()
    {
        return null;
    }

    protected string GetExtraQuery()
    {
        return null;
    }

    private void HandleSensorEvent(String eventText)
    {
        try
        {
            // Any exception in this method, such as from a frame lacking the "&on" field, is
            // caught below and only logged, so a malformed event never stops the read loop.
            string state = TextParser.GetFieldValue(eventText, "&on", new char[] { '=' }, new char[] { '\r' });

            if (state.Equals("1"))
            {
                int sensorId;
                // If the sensor number does not parse, TryParse leaves sensorId at 0 and the pulse
                // is raised for input 0.
                int.TryParse(TextParser.GetFieldValue(eventText, "sensor", new char[] { '=' }, new char[] { '&' }), out sensorId);

                OnInputSignalLevelChanged(sensorId, 1);

                // The wait runs on the playback loop's thread, so no further frames are read
                // during the three seconds of each pulse.
                ThreadHelper.Wait(3000);

                OnInputSignalLevelChanged(sensorId, 0);
            }
        }
        catch (Exception)
        {
            Logger.Log("Ошибка при получении значения на входе камеры. ");
        }
    }
}
