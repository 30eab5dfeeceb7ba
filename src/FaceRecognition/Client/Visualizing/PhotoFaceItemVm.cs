/*
 * View model for one detected-face item: it shows the face photo from a detection event and, once
 * a database face id is set, the matching database portrait. DownloadFaceImageAsync decodes the
 * event's image bytes, or asks the face database cache for a cropped archive frame when there are
 * none. It freezes the bitmap and raises FaceImageLoaded only when the image counts as an archive
 * frame. The database portrait is fetched lazily the first time DatabasePhoto is read and kept in
 * a field. Both downloads log errors instead of throwing.
 */
using System;
using System.Linq;
using System.Linq.Expressions;
using System.Threading;
using System.Threading.Tasks;
using Gardalor;
using Gardalor.RealTimeFrameProviding;
using FaceRecognition.Client.Common;
using FaceRecognition.Commands;
using FaceRecognition.Common;
using FaceRecognition.Events;
using FaceRecognition.Settings;
using GUISDK.Helpers;

namespace FaceRecognition.Client.Visualizing
{
    internal class PhotoFaceItemVm : BaseViewModel
    {
        private readonly double _itemHeight;
        private readonly FaceDetectedNotifyEvent _event;
        private readonly Guid _channelId;
        private readonly FaceDatabaseClientCache _faceDatabaseCache;

        private System.Windows.Media.Imaging.BitmapFrame _databaseFacePhoto;
        public event Action FaceImageLoaded;

        public Guid DatabaseFaceId { get; set; }

        public System.Windows.Media.Imaging.BitmapFrame DatabasePhoto
        {
            get
            {
                // With no database face there is nothing to fetch, so null is returned and no
                // download starts.
                if (DatabaseFaceId == Guid.Empty)
                    return null;

                // The download task is not awaited, so the first read returns the current stored
                // value (null until the download assigns it); later reads re-assign the cached
                // frame.
                if (_databaseFacePhoto == null)
                    Task.Run(async () => await DownloadDatabaseFaceImageAsync(DatabaseFaceId));
                else
                    DatabasePhoto = _databaseFacePhoto;
                
                return NotifyPropertyGet(() => DatabasePhoto);
            }
            set
            {
                NotifyPropertySet(() => DatabasePhoto, value);
            }
        }
        public System.Windows.Media.Imaging.BitmapFrame Photo
        {
            get { return NotifyPropertyGet(() => Photo); }
            set { NotifyPropertySet(() => Photo, value); }
        }

        public bool IsArchiveFrameEnabled
        {
            get { return NotifyPropertyGet(() => IsArchiveFrameEnabled); }
            set { NotifyPropertySet(() => IsArchiveFrameEnabled, value); }
        }

        public bool IsFaceImageLoaded { get; set; }

        public PhotoFaceItemVm(FaceDetectedNotifyEvent rawEvent, double itemHeight, Guid channelId, FaceDatabaseClientCache faceDatabaseCache)
        {
            _channelId = channelId;
            _faceDatabaseCache = faceDatabaseCache;
            _itemHeight = itemHeight;
            _event = rawEvent;
        }

        public async void DownloadFaceImageAsync()
        {
            try
            {  
                if (_event.ImageBytes == null)
                {
                    var result = await GetFaceImageFromArchive();
                    // Freezing makes the bitmap read-only, so it can be used from threads other
                    // than the one that built it.
                    result.Freeze();
                    Photo = result;
                }
                try
                {
                    using (var ms = new System.IO.MemoryStream(_event.ImageBytes))
                    {
                        // OnLoad decodes all pixels immediately, so the frame stays valid after
                        // the using block disposes the stream.
                        var result = System.Windows.Media.Imaging.BitmapFrame.Create(ms, 
                            System.Windows.Media.Imaging.BitmapCreateOptions.None, 
                            System.Windows.Media.Imaging.BitmapCacheOption.OnLoad);
                        //Это может быть заглушка - точное определение в методе GetJpegBytesForNotFoundEvent.
                        IsArchiveFrameEnabled = true;

                        result.Freeze();
                        Photo = result;
                    }
                }
                catch (ArgumentNullException exc)
                {
                    var result = await GetFaceImageFromArchive();
                    result.Freeze();
                    Photo = result;
                }

                // For decoded event bytes the flag was set to true above; for archive crops it
                // comes from the cache result, so a non-archive crop leaves IsFaceImageLoaded
                // false and raises no event.
                if (!IsArchiveFrameEnabled) 
                    return;

                IsFaceImageLoaded = true;
                FaceImageLoaded?.Invoke();
            }
            catch (Exception exc)
            {
                LogManager.LogException(exc, "Error durring face download");
            }
        }
        private async Task<System.Windows.Media.Imaging.BitmapFrame> GetFaceImageFromArchive()
        {
            System.Windows.Media.Imaging.BitmapFrame resultImage;
            var faceRect = new ThumbnailInfo(_event.FaceLeft, _event.FaceTop, _event.FaceWidth, _event.FaceHeight);
            // The archive lookup is cancelled after 60 * 1000 ms, that is 60 seconds.
            using (var tokenSource = new CancellationTokenSource(60 * 1000))
            {
                var eventTimeUtc = _event.EventTime;
                var faceImage = await _faceDatabaseCache.FindCroppedPhotoAsync(_channelId, eventTimeUtc, faceRect, false, _itemHeight, tokenSource.Token);
                IsArchiveFrameEnabled = faceImage.IsArchiveFrame;
                var decompressedImage = faceImage.BitmapFrame;
                // Wraps the decompressed buffer as a 96-dpi Bgr24 bitmap using the frame's own
                // width, height and stride, so the buffer has to hold at least Stride × Height
                // bytes.
                var bitmapSource = System.Windows.Media.Imaging.BitmapSource.Create(decompressedImage.Width, decompressedImage.Height, 96, 96, System.Windows.Media.PixelFormats.Bgr24, null, decompressedImage.Data, decompressedImage.Stride);
                bitmapSource.Freeze();
                resultImage = System.Windows.Media.Imaging.BitmapFrame.Create(bitmapSource);
            }                                 
            return resultImage;
        }

        private async Task DownloadDatabaseFaceImageAsync(Guid databaseRecordId)
        {
            try
            {
                // DatabaseFaceId is settable and is read again here after the getter started the
                // task, while the lookup still uses databaseRecordId.
                if (DatabaseFaceId == Guid.Empty) 
                    return;

                var faceIds = new System.Collections.Generic.List<Guid>() { databaseRecordId };
                var facePatternResultDictionary = await _faceDatabaseCache
                    .GetFacePatternsAsync(faceIds)
                    .ConfigureAwait(true);

                // Only one id was requested, so the value of the first entry is used.
                var facePatterns = facePatternResultDictionary.FirstOrDefault().Value;
                _databaseFacePhoto = facePatterns.GetPortrait().GetDecompressedImage();
                // Setting the property notifies bindings; since the field is now filled, a later
                // read takes the cached branch instead of starting another download.
                DatabasePhoto = _databaseFacePhoto;
            }
            catch (Exception exc)
            {
                LogManager.LogException(exc, "Error while downloading face database");
            }
        }
    }
}
