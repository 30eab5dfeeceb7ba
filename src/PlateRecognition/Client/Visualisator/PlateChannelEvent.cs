/*
 * Pairs a recognized plate event with an alarm flag, both fixed at construction.
 */
namespace PlateRecognition.Client.Visualisator
{
    using AutoVPRSPlugin;

    internal class PlateChannelEvent
    {
        public readonly PlateRecognizedEvent RawEvent;
        public readonly bool IsAlarm;

        public PlateChannelEvent(PlateRecognizedEvent ev, bool alarm)
        {
            RawEvent = ev;
            IsAlarm = alarm;
        }
    }
}
