/*
 * Contract for the face database view: it raises events when the database is modified or closed,
 * and takes new or updated records built from a face bitmap and its detection event.
 */
using System;
using System.Windows.Media.Imaging;
using FaceRecognition.Events;

namespace FaceRecognition.Client.FaceDatabase
{
    internal interface IFaceDatabasePresenter
    {
        event Action FaceDatabaseModified;
        event Action FaceDatabaseClosed;
        void AddNewRecord(Guid recordId, BitmapFrame faceBitmap, FaceDetectedNotifyEvent faceEvent);
        void UpdateRecord(BitmapFrame faceBitmap, FaceDetectedNotifyEvent faceEvent);
        void ShowFaceDatabase(bool applyUnrecognitionFilter = false);
        void SelectRecord(Guid recordId);
    }
}
