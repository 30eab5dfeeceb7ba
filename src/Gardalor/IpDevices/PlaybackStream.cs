/*
 * Opens an archive playback from the device and exposes it as a sequence of data chunks.
 * StartPlayback turns a device-local span into seconds of the start date, posts the playback
 * request and wraps the response stream. The private constructor splits that stream on the
 * four-byte start code and gets a chunk reader from the supplied factory. ReadChunk only forwards
 * to that reader, so this object holds the open response stream for as long as its caller keeps
 * reading.
 */
using System;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;
using Gardalor.Diagnostics.Debugging;
using Gardalor.Frames.Audio;
using Gardalor.Frames.Video;
using Gardalor.IpDevices.HttpDrivers;
using Gardalor.IpDevices.Storage.Archive;
using Gardalor.Logging;
using Gardalor.RealTimeFrameProviding;
using Basic.Data;
using Basic.Device.Storage;
using Basic.Device.Storage.Archive;
using Basic.Parsing.TransportLevel.Pattern;
using Basic.Utils.Cgi;
using ChunkReader3 = PatternParser2;
using IChunkReaderFactory = FrameAssembler;
using MultipartBorderParser = PatternParser3;

// ReSharper disable once CheckNamespace
namespace Gardalor.IpDevices
{
    internal class PlaybackStream
    {
        // Numbers {0, 0, 0, 1} are NAL-header
        private static readonly byte[] NalHeader = new byte[] {0, 0, 0, 1};

        private readonly ChunkReader3 _chunkReader;

        private PlaybackStream(Stream stream, IChunkReaderFactory readerFactory)
        {
            // The start code is given as both the opening and the closing border.
            MultipartBorderParser streamSource = new MultipartBorderParser(stream, NalHeader,
                NalHeader, IncomingBorder.First);
            _chunkReader = readerFactory.CreateParser<ChunkReader3>(streamSource);
        }

        public static PlaybackStream StartPlayback(ConnectionParameters conParams, IChunkReaderFactory parserFactory, DateTime startDateTimeDeviceLocal, DateTime endDateTimeDeviceLocal)
        {
            // Only the time of day is sent, together with the start's date: 23:50 to 00:10 of the
            // next local day becomes begin 85800 and end 600 on the first date.
            int startTime = (int) startDateTimeDeviceLocal.TimeOfDay.TotalSeconds;
            int endTime = (int) endDateTimeDeviceLocal.TimeOfDay.TotalSeconds;
            DateTime fragmentDate = startDateTimeDeviceLocal.Date;

            WebRequest request = CreatePlaybackRequest(conParams, fragmentDate, startTime, endTime);
            WebResponse response = request.GetResponse();
            Stream stream = response.GetResponseStream();

            return new PlaybackStream(stream, parserFactory);
        }

        public ByteDataChunk ReadChunk(CancellationToken token)
        {
            return _chunkReader.ReadChunk(token);
        }

        private static WebRequest CreatePlaybackRequest(ConnectionParameters conParams, DateTime archiveFragmentDateDeviceLocal, int startTimeInSecondsOfDay, int endTimeInSecondsOfDay)
        {
            CgiRequest2 requestInfo =
                new CgiRequest2(conParams, "/action/stream?subject=playback");
            requestInfo.SetAuthenticationType(WebRequestAuthenticationType.Basic);
            string playbackMessage = string.Format("<?xml version=\"1.0\" encoding=\"utf-8\"?><request><playback><chn>0</chn><date>{0:yyyyMMdd}</date><begin>{1}</begin><end>{2}</end></playback></request>", archiveFragmentDateDeviceLocal, startTimeInSecondsOfDay, endTimeInSecondsOfDay);
            byte[] data = Encoding.UTF8.GetBytes(playbackMessage);

            // ContentLength has to be set before GetRequestStream, and the body is fully written
            // and closed before StartPlayback calls GetResponse. Timeout bounds both of those
            // calls, in milliseconds.
            WebRequest newRequest = WebRequestFactory.CreatePostRequest(requestInfo);
            newRequest.ContentLength = data.Length;
            newRequest.Timeout = 60000;
            var stream = newRequest.GetRequestStream();
            StreamHelper.WriteBytes(stream, data);
            stream.Close();

            return newRequest;
        }
    }
}
