/*
 * Immutable pairing of a channel id with the recognized plate events gathered for a scheduled
 * report; the list is stored as passed, not copied.
 */
using System;
using System.Collections.Generic;
using AutoVPRSPlugin;

namespace PlateRecognition
{
   
    
    public sealed class PlateScheduledReportData
    {
        public List<PlateRecognizedEvent> EventsList { get; }
        public Guid ChannelId { get; }

        public PlateScheduledReportData(Guid channelId, List<PlateRecognizedEvent> eventsList)
        {
            EventsList = eventsList;
            ChannelId = channelId;
        }
    }
}
