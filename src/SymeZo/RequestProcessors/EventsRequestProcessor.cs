/*
 * Streams changes in one channel's archive-recording state to an authenticated client over a
 * chunked response. After login, channel and access checks, Initialize attaches a private event
 * queue, keyed by _queuId, to the user's real-time channel and starts events processing there. The
 * loop then dequeues events with a timeout, writes an ArchiveRecChangedEvent message only when the
 * recording flag changes, and otherwise sends keep-alive data when its interval has passed. The
 * loop ends when the request is aborted or a write fails, and the finally block detaches the queue
 * again.
 */
using System;
using System.Xml.Serialization;
using Gardalor;
using Gardalor.Config;
using Gardalor.Archiving.GFramesStorage;
using Gardalor.ClientServer;
using Gardalor.ClientServer.RawProcessors;
using Gardalor.RealTimeFrameProviding;
using SymeZo.Utils;
using Gardalor.Misc;
using CommonTools.DataQueue;

namespace SymeZo.RequestProcessors
{
    [RawRequestProcessorRegInfo(RequestName = "events", NeedAuth = true,
                                       RequestProcessorType = typeof(EventsRequestProcessor))]
    internal class EventsRequestProcessor : HttpRequestProcessorBase
    {
        private readonly GatewayRtChannelProvider _gatewayRtChannelProvider;
        /// <summary>
        /// Filled by the real-time channel with events for this request only; attach and detach
        /// both use _queuId as its key.
        /// </summary>
        private readonly DataQueue<CoreEvent> _eventQueue = new DataQueue<CoreEvent>(10, false, false);
        private readonly Guid _queuId = Guid.NewGuid();
        private RealTimeCameraChannel _rtChannel;


        public EventsRequestProcessor(RequestValidator requestValidator, IAuthorizator authorizator,
           IChannelsConfigReader channelsConfigReader, GatewayRtChannelProvider gatewayRtChannelProvider) :
            base(requestValidator, authorizator, channelsConfigReader)
        {
            _gatewayRtChannelProvider = gatewayRtChannelProvider;
        }

        protected override void AfterConstruct()
        {
            CurrentResponse.SendChunked = true;
            CurrentResponse.ContentType = HttpContentTypes.ComboContentType;
            CurrentResponse.AddHeader("Cache-Control", "no-cache,no-store,max-age=0,must-revalidate");
            CurrentResponse.AddHeader("Pragma", "no-cache");
            CurrentResponse.AddHeader("Expires", "Sat, 26 Jul 1997 05:00:00 GMT");
        }

        private bool ParseInputParameters()
        {
            if (!ParseLoginParametersFromCommandQuery())
            {
                return false;
            }

            if (!LoadChannelFromCommandOrSendError())
            {
                return false;
            }

            if (!LoadUserAndCheckAccessOrSendError())
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Runs only after parsing and access checks succeed, since it needs the requested channel
        /// id and CurrentUser they load.
        /// </summary>
        private void Initialize()
        {
            _rtChannel = _gatewayRtChannelProvider.FindRealTimeCameraChannelForUser(GetRequestedChannelId(), CurrentUser);
            _rtChannel.AttachEventQueue(_queuId, _eventQueue);
            _rtChannel.StartEventsProcessing();
        }

        public override void ProcessRequest()
        {
            try
            {
                CurrentRequest.InputStream.Close();

                if (!ParseInputParameters())
                {
                    return;
                }

                Initialize();

                using (var preparedOutputStream = new ResponseStreamWriterFactory().CreateWriter(
                    CurrentResponse.OutputStream, 3, 0))
                {
                    // Starts as null, so the first event carrying a channel state produces a write
                    // whichever value it has; after that only changes of ArchiveRec are written.
                    bool? lastArchiveRecState = null;
                    var lastTickCount = Environment.TickCount;
                    while (!RequestIsAborted)
                    {
                        // Waits with a timeout of 1000; a null result, or an event with no state
                        // change, falls through to the keep-alive check below.
                        var newEvent = _eventQueue.Dequeue(1000);

                        if (newEvent?.ChannelState != null && lastArchiveRecState != newEvent.ChannelState.ArchiveRec)
                        {
                            lastArchiveRecState = newEvent.ChannelState.ArchiveRec;
                            var archiveRecState = lastArchiveRecState.Value ? ArchiveRecState.On : ArchiveRecState.Off;

                            var data = GetEventBytes(new ArchiveRecChangedEvent { ArchiveRecState = archiveRecState });

                            // A false return from the writer ends the loop and so the response.
                            if (!preparedOutputStream.Write(data, 0, data.Length, false))
                            {
                                break;
                            }
                        }
                        else if (CheckKeepAliveTimeoutPassed(ref lastTickCount, 2500d))
                        {
                            // Sent once CheckKeepAliveTimeoutPassed reports that 2500 has passed
                            // since lastTickCount, which is passed by ref so the helper can update
                            // it.
                            var data = CreateKeepAliveBytes();
                            if (!preparedOutputStream.Write(data, 0, data.Length, false))
                            {
                                break;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                ErrorHandler.RegisterError(ex, "Error in receiving events");
            }
            finally
            {
                // Runs even when parsing failed before Initialize; Release looks the channel up
                // itself and does nothing if none is found.
                Release();
            }
        }

        private void Release()
        {
            var rtChannel = _gatewayRtChannelProvider.FindRealTimeCameraChannelForUser(GetChannelId(), CurrentUser);
            rtChannel?.DetachEventQueue(_queuId);
        }

        /// <summary>
        /// Builds one message: an info header from GetInfoHeader carrying the XML body's length and
        /// the event time, followed by the body. For a 40-byte header and a 100-byte body the
        /// result is 140 bytes, with the body starting at offset 40.
        /// </summary>
        private byte[] GetEventBytes(Event newEvent)
        {
            var rawEventBytes = GetBytesFromObject(newEvent, false);
            var headerBytes = GetInfoHeader("text/xml", rawEventBytes.Length, newEvent.EventTime);
            var totalBytes = new byte[headerBytes.Length + rawEventBytes.Length];
            Buffer.BlockCopy(headerBytes, 0, totalBytes, 0, headerBytes.Length);
            Buffer.BlockCopy(rawEventBytes, 0, totalBytes, headerBytes.Length, rawEventBytes.Length);
            return totalBytes;
        }
    }

    [Serializable]
    public class Event
    {
        /// <summary>
        /// Set to the UTC time the event object is created, and carried in the message header.
        /// </summary>
        public DateTime EventTime = DateTime.UtcNow;
    }

    [Serializable]
    public class ArchiveRecChangedEvent : Event
    {
        public ArchiveRecState ArchiveRecState;
    }
}
