/*
 * Copies the channel id, face id and local time out of a face viewer item into a read-only record
 * that holds only those three values.
 */
using System;
using FaceRecognition.Client.Visualizing;

namespace FaceRecognition.Client.Report.WorkTimeTrackingReport
{
    internal class WorkTimeTrackingFaceRecord
    {
        public WorkTimeTrackingFaceRecord(FaceViewerItemVm face)
        {
            DateTimeLocal = face.DateTimeLocal;
            ChannelId = face.ChannelId;
            Id = face.Id;
        }

        public Guid ChannelId { get; }
        public Guid Id { get; }
        public DateTime DateTimeLocal { get; }
    }
}
