/*
 * Holds one plate-recognition search hit: its channel, its event time and a normalized rectangle
 * around the plate. The constructor reads the nearest archived video frame to the event. If a
 * usable frame comes back, it widens the plate box and divides it by the frame size; if not, it
 * falls back to a 1x1 rectangle at the origin.
 */
using System;
using Gardalor;
using Gardalor.Search;
using Gardalor.DataTypes;
using System.Windows;
using PlateRecognition.Common;
using AutoVPRSPlugin;

namespace PlateRecognition.Client.UnifiedSearch
{
    public class AutoSearchResult : ISearchResult
    {
        #region ISearchResult implementation

        public DateTime EventTime { get; set; }

        /// <summary>
        /// Mirrors EventTime, so setting EventTime also changes Timestamp.
        /// </summary>
        public DateTime Timestamp
        {
            get { return EventTime; }
        }

        public Guid ChannelId { get; private set; }

        public Rect ObjectRect { get; private set; }

        #endregion

        public AutoSearchResult(Guid channelId, DateTime eventTime, Gardalor.RealTimeFrameProviding.IArchiveEvent result)
        {
            ChannelId = channelId;
            EventTime = eventTime;

            var plateEvent = result.RawEvent as PlateRecognizedEvent;
            ObjectRect = GetFrameAndPlateFromArchive(channelId, plateEvent);
        }

        private Rect GetFrameAndPlateFromArchive(Guid channel, PlateRecognizedEvent plateEvent)
        {
            int width, height, heightCAT;
            int format;
            byte[] frameBytes;
            DateTime? frameTime;
            bool isImageReceived = PlateRecognitionCommon.HostToolSet.GetArchiveReader().FindVideoFrameNearest(
                    channel,
                    plateEvent.EventTime,
                    out width, out height, out heightCAT, out format, out frameBytes, out frameTime);
            // Any failed lookup, zero dimension, non-zero format or missing pixel data leads to
            // the fallback rectangle.
            if (!isImageReceived || width == 0 || height == 0 || heightCAT == 0 || format != 0 || frameBytes == null)
            {
                return new Rect(new Size(1, 1));
            }
            else//frame was received
            {
                return GetCatRect(plateEvent, width, height);
            }
        }

        /// <summary>
        /// Widens the plate box by 1.5 plate widths on each side, 8 plate heights above and 3
        /// below, then divides by the frame size. For example, plate L=100, T=200, R=140, B=210
        /// gives X=40, Y=120, W=160, H=120. In a 640x480 frame that becomes (0.0625, 0.25, 0.25,
        /// 0.25). Results are not clamped to the 0..1 range.
        /// </summary>
        private Rect GetCatRect(PlateRecognizedEvent plateEvent, int width, int height)
        {
            var plateRect = new Rect(plateEvent.L, plateEvent.T, plateEvent.R - plateEvent.L, plateEvent.B - plateEvent.T);
            double top = plateRect.Height * 8;
            double left = plateRect.Width / 2 * 3;
            double bottom = plateRect.Height * 3;
            double right = plateRect.Width / 2 * 3;
            var catRect = new Rect
            {
                X = plateRect.X - left,
                Y = plateRect.Y - top,
                Width = left + right + plateRect.Width,
                Height = top + bottom + plateRect.Height
            };

            return new Rect(catRect.Left / width, catRect.Top / height, catRect.Width / width, catRect.Height / height);
        }
    }
}
