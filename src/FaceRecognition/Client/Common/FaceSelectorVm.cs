/*
 * View model for a dialog where the user frames a face on an image and face analysis checks the
 * frame. While the photo state is NotProcessed, each set of FaceRectAbs cancels the running
 * analysis and restarts a one-second one-shot timer. When the timer fires, the framed part is
 * cropped, shrunk and compressed, then sent to the cache for face data and a similar-record
 * search, with a token check after each await. The first successful result snaps the frame onto
 * the landmarks. OK stays disabled while analysis runs, has failed, or a frame move is pending.
 */
#region

using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Gardalor.GUI;
using FaceRecognition.Client.FaceDatabase;
using FaceRecognition.Client.Report;
using FaceRecognition.Common;
using FaceRecognition.Common.Landmarks;
using GUISDK.GuiEngine;
using GUISDK.Helpers;
using Localization.Strings;
using Timer = System.Timers.Timer;
using RelayCommand = GUISDK.Controls.RelayCommand;

#endregion

namespace FaceRecognition.Client.Common
{
    using FaceRecognitionPlugin = Localization.Strings.FaceRecognitionPlugin;
    [View(typeof(FaceReportLandmarkFinderDialog))]
    internal sealed class FaceSelectorVm : ViewModelWithOkCancelOptions
    {
        private readonly FaceDatabaseClientCache _cache;
        private readonly FaceRecord _faceRecord;
        private readonly ImageCompressed24Bit _imageBytes;
        /// <summary>
        /// One-shot, one-second timer that debounces frame moves, so analysis starts only after the
        /// frame has been still for a second. Its Elapsed event is raised on a thread-pool thread.
        /// </summary>
        private readonly Timer _inactivityTimer;
        /// <summary>
        /// True until the first analysis has drawn landmarks or found none. While it is true, a
        /// successful result moves the frame onto the landmarks.
        /// </summary>
        private bool _isImageNotProcessed;
        /// <summary>
        /// Belongs to the latest analysis run; cancelling it marks that run's results as stale.
        /// </summary>
        private CancellationTokenSource _cancellationTokenSource;

        public FaceSelectorVm(FaceDatabaseClientCache cache, FaceRecord faceRecord,
            ImageCompressed24Bit encodedImage, BitmapFrame decodedImage, 
            FaceSelectorHelper faceSelectorHelper) : base(FaceRecognitionPlugin.Reports.FaceDetection, "")
        {
            _inactivityTimer = new Timer(1000){AutoReset = false};
            _inactivityTimer.Elapsed += UpdateLandmarks;
            _cache = cache;
            _isImageNotProcessed = true;
            FaceData = FaceData.GetEmptyFaceData();
            FaceMenuVm = new FaceMenuVm();
            _faceRecord = faceRecord;
            _imageBytes = encodedImage;
            Image = decodedImage;
            FaceSelectorHelper = faceSelectorHelper;
            // Without an image the constructor stops here and leaves LandmarkVm null and
            // FaceRectAbs unset. The timer handler checks for a null LandmarkVm.
            if (Image == null)
            {
                return;
            }
            FaceSelectorHelper.SetScaledImageSize(Image.PixelWidth, Image.PixelHeight);
            FaceRectAbs = FaceSelectorHelper.GetDefaultFaceRect();
            // Setting FaceRectAbs above may have started the timer. Stopping it here means no
            // analysis runs until the frame is set again.
            _inactivityTimer.Stop();
            AreLandmarksDisabled = false;
            LandmarkVm = new LandmarkVm(FaceSelectorHelper);
        }

        /// <summary>
        /// Builds an instance with no cache, record or image, so only the helper is available.
        /// </summary>
        public FaceSelectorVm(FaceSelectorHelper faceSelectorHelper) : this(null, null, null, null, faceSelectorHelper)
        {
            
        }

        public FaceData FaceData { get; private set; }
        
        public bool ImageProcessed => !_isImageNotProcessed;

        public FaceMenuVm FaceMenuVm
        {
            get { return NotifyPropertyGet(() => FaceMenuVm); }
            set { NotifyPropertySet(() => FaceMenuVm, value); }
        }

        public string LandmarksInfoText
        {
            get { return NotifyPropertyGet(() => LandmarksInfoText); }
            set { NotifyPropertySet(() => LandmarksInfoText, value); }
        }
      
        public FaceSelectorHelper FaceSelectorHelper
        {
            get { return NotifyPropertyGet(() => FaceSelectorHelper); }
            set { NotifyPropertySet(() => FaceSelectorHelper, value); }
        }

        public LandmarkVm LandmarkVm
        {
            get { return NotifyPropertyGet(() => LandmarkVm); }
            set { NotifyPropertySet(() => LandmarkVm, value); }
        }
  
        public FacePhotoState PhotoState
        {
            get { return NotifyPropertyGet(() => PhotoState); }
            // Besides notifying, this refreshes the menu flag, which is true when the photo is
            // rejected or the face is not recognizable. It also puts back the default frame when
            // the state returns to NotProcessed on a loaded image with no face rect found.
            set
            {
                NotifyPropertySet(() => PhotoState, value);
                FaceMenuVm.IsRecognizableFace = PhotoState == FacePhotoState.Rejected ||
                                                !IsRecognizableFace;
                if (PhotoState == FacePhotoState.NotProcessed && FaceData.FaceRect == Rect.Empty && Image != null)
                {
                    FaceRectAbs = FaceSelectorHelper.GetDefaultFaceRect();
                }
            }
        }

        public bool IsSearchMode
        {
            get { return NotifyPropertyGet(() => IsSearchMode); }
            set { NotifyPropertySet(() => IsSearchMode, value); }
        }
 
        public bool IsImageLoaded => Image != null;

        public PointCollection PolygonPoints
        {
            get { return NotifyPropertyGet(() => PolygonPoints); }
            set { NotifyPropertySet(() => PolygonPoints, value); }
        }

        public Rect FaceRectAbs
        {
            get { return NotifyPropertyGet(() => FaceRectAbs); }
            // Each set marks the frame as changing, which disables OK until an analysis clears the
            // flag. In NotProcessed state it also cancels the running analysis and restarts the
            // timer. It always rebuilds the shading polygon.
            set
            {
                IsFaceRectChanging = true;
                if(PhotoState == FacePhotoState.NotProcessed)
                {
                    ProcessingFace = false;
                    _cancellationTokenSource?.Cancel();
                    _inactivityTimer.Stop();
                    _inactivityTimer.Start();
                }
                NotifyPropertySet(() => FaceRectAbs, value);
                SetBackgroundPolygonPoints();
            }
        }

        public Rect FoundRelativeFaceRectangle { get; private set;}

        public BitmapSource Image
        {
            get { return NotifyPropertyGet(() => Image); }
            private set { NotifyPropertySet(() => Image, value); }
        }

        public bool AreLandmarksDisabled
        {
            get { return NotifyPropertyGet(() => AreLandmarksDisabled); }
            set { NotifyPropertySet(() => AreLandmarksDisabled, value); }
        }

        public bool ProcessingFace
        {
            get { return NotifyPropertyGet(() => ProcessingFace); }
            set
            {
                NotifyPropertySet(() => ProcessingFace, value);
                // This setter and IsFaceRectChanging's both replace OkCommand with a new
                // RelayCommand, so the view evaluates CanProcessOk again.
                OkCommand = new RelayCommand(OnOk, CanProcessOk);
            }
        }

        public bool IsFaceRectChanging
        {
            get { return NotifyPropertyGet(() => IsFaceRectChanging); }
            set
            {
                NotifyPropertySet(() => IsFaceRectChanging, value);
                OkCommand = new RelayCommand(OnOk, CanProcessOk);
            }
        }

        public bool IsRecognizableFace
        {
            get { return NotifyPropertyGet(() => IsRecognizableFace); }
            set
            {
                NotifyPropertySet(() => IsRecognizableFace, value);
                FaceMenuVm.IsRecognizableFace = PhotoState == FacePhotoState.Rejected ||
                                                !IsRecognizableFace;
            }
        }

        /// <summary>
        /// Unhooks and disposes the timer, so no further ticks reach UpdateLandmarks through this
        /// handler.
        /// </summary>
        public override void Dispose()
        {
            base.Dispose();
            _cancellationTokenSource?.Dispose();
            _inactivityTimer.Elapsed -= UpdateLandmarks;
            _inactivityTimer.Dispose();
        }

        /// <summary>
        /// Replaces the helper for a new display box and refits the image to it. Image must be set.
        /// </summary>
        public void SetSize(int width, int height)
        {
            FaceSelectorHelper = new FaceSelectorHelper(width, height);
            FaceSelectorHelper.SetScaledImageSize(Image.PixelWidth, Image.PixelHeight);
        }

        /// <summary>
        /// OK needs a finished, successful analysis of the current frame: none running, no failure
        /// flag, the first result handled, and no frame move waiting.
        /// </summary>
        protected override bool CanProcessOk(object o)
        {
            return !ProcessingFace && !LandmarkVm.IsLandmarkProcessingFailed && ImageProcessed && !IsFaceRectChanging;
        }

        private void SetBackgroundPolygonPoints()
        {
            // Goes through Invoking.InvokeIfRequired because the frame can be set from the timer's
            // thread through ProcessNewImage.
            Invoking.InvokeIfRequired(()=>
            {
                PolygonPoints?.Clear();
                PolygonPoints = FaceSelectorHelper.CreateBackgroundPolygonPoints(FaceRectAbs);
            });
           
        }
      
        /// <summary>
        /// Timer handler. Because it is async void, every exception is caught and logged here
        /// instead of escaping to the thread pool. It cancels the previous run and gives the new
        /// one a fresh token before awaiting the analysis.
        /// </summary>
        private async void UpdateLandmarks(object sender, System.Timers.ElapsedEventArgs elapsedEventArgs)
        {
            try
            {
                _cancellationTokenSource?.Cancel();
                _cancellationTokenSource = new CancellationTokenSource();
                var token = _cancellationTokenSource.Token;
                LandmarksInfoText = string.Empty;
                if(LandmarkVm == null)
                {
                    return;
                }
                LandmarkVm.IsLandmarkProcessingFailed = false;
                await UpdateLandmarks(token);
                // This clears IsFaceRectChanging and enables OK only after the analysis has
                // finished and no newer rect move is waiting for its own analysis.
                if (!token.IsCancellationRequested || !_inactivityTimer.Enabled)
                {
                    IsFaceRectChanging = false;
                }
            }
            catch(Exception e)
            {
                LogManager.LogException(e, "Error while updating landmarks");
            }
        }

        private void UpdateLandmarksErrorText(string message)
        {
            LandmarkVm.IsLandmarkProcessingFailed = true;
            LandmarksInfoText = message;
        }

        /// <summary>
        /// Runs one analysis. It crops the decompressed source by the frame's relative rect,
        /// shrinks the crop to at most 300 on its longer side, compresses it, asks the cache for
        /// face data, then searches for similar records by the returned index.
        /// </summary>
        private async Task UpdateLandmarks(CancellationToken cancellationToken)
        {
            try
            {
                if (Image == null)
                {
                    DrawLandmarks(null, Rect.Empty);
                    return;
                }
                ProcessingFace = true;
                LandmarkVm.AreLandmarksVisible = false;
                // Clears earlier results, so a failed run leaves no stale landmarks or index
                // behind.
                FaceData = FaceData.GetEmptyFaceData();

                try
                {
                    LandmarksInfoText = FaceRecognitionPlugin.Catalog.ProcessingImage;
                    var relativeRectangle = FaceSelectorHelper.RelativeFaceRectangle(FaceRectAbs);
                    var croppedImage = ClientFaceUtils.CreateCroppedFrame(_imageBytes.GetDecompressedImage(), relativeRectangle);
                    var resizedImage = ClientFaceUtils.ResizeFrame(croppedImage);
                    var byteImage = resizedImage.GetCompressedImage();
                    var facePattern = new FacePattern(byteImage, default(FaceCompressedIndex));
                    var result = await _cache.GetFaceDataAsync(facePattern);
                    // After each await, a cancelled token means a newer frame move took over, so
                    // this run returns without touching state.
                    if (cancellationToken.IsCancellationRequested)
                    {
                        return;
                    }
                    FaceData = result.FaceData;

                    var index = new FaceCompressedIndex(FaceData.Index, 1);
                    var similarRecordsId = await _cache.FindSimilarRecordsAsync(
                        new List<FaceCompressedIndex>{index}, Int32.MinValue);
                    if (cancellationToken.IsCancellationRequested)
                    {
                        return;
                    }
                    FoundRelativeFaceRectangle = CommonFaceUtils.EnlargeRectInsideBoundingRect(relativeRectangle,
                        FaceData.FaceRect, 1.5, false);

                    LandmarksInfoText = FaceRecognitionPlugin.Catalog.FaceFound;
                    // When an existing record is being edited and the face matches other people
                    // but not that record, the first match's name is shown as an error. This also
                    // disables OK.
                    if (_faceRecord != null && similarRecordsId.Count != 0)
                    {
                        var records = await _cache.GetRecordsAsync();
                        if (cancellationToken.IsCancellationRequested)
                        {
                            return;
                        }
                        var name = records[similarRecordsId.FirstOrDefault()].FullName;
                        if (!similarRecordsId.Contains(_faceRecord.Id))
                        {
                            UpdateLandmarksErrorText(
                                string.Format("{0} ({1})", FaceRecognitionPlugin.Catalog.SimilarPersonFound, name));
                        }
                    }
                }
                catch (FaceCommandProcessingException e)
                {
                    // A service error becomes the info text and blocks OK unless the run was
                    // superseded. Flow then continues below with whatever FaceData holds.
                    if (cancellationToken.IsCancellationRequested)
                    {
                        return;
                    }
                    UpdateLandmarksErrorText(e.Message);
                }
                catch (FaceCommandConnectionException e)
                {
                    if (cancellationToken.IsCancellationRequested)
                    {
                        return;
                    }
                    UpdateLandmarksErrorText(e.Message);
                }

                // Reached after success or a handled service error. IsRecognizableFace follows
                // whether an index was found.
                ProcessingFace = false;
                DrawLandmarks(FaceData.Landmarks, FaceData.FaceRect);
                IsRecognizableFace = FaceData.Index != null;
            }
            catch (OperationCanceledException)
            {
            }
            catch (Exception e)
            {
                // Any other error is logged, and it is shown only while the run is still current.
                LogManager.LogException(e, "Failed to update landmarks");
                if (!cancellationToken.IsCancellationRequested)
                {
                    UpdateLandmarksErrorText(e.Message);
                    ProcessingFace = false;
                }
            }
        }

        /// <summary>
        /// With no landmarks, the markers are hidden and first-image handling ends, so the frame
        /// will not snap later. Otherwise the landmarks are placed relative to the current frame,
        /// and on the first image the frame snaps to them.
        /// </summary>
        private void DrawLandmarks(ILandmarks landmarks, Rect faceRect)
        {
            if (landmarks == null)
            {
                LandmarkVm.AreLandmarksVisible = false;
                _isImageNotProcessed = false;
                return;
            }

            LandmarkVm.AreLandmarksVisible = true;

            LandmarkVm.ShiftAndScaleLandmarks(landmarks, faceRect, FaceRectAbs);
            if (_isImageNotProcessed)
            {
                ProcessNewImage();
            }
        }
        /// <summary>
        /// Setting FaceRectAbs restarts the timer and cancels the current token. The timer is
        /// stopped right after so the snap does not start another analysis, and the caller's check
        /// then sees a disabled timer.
        /// </summary>
        private void ProcessNewImage()
        {
            FaceRectAbs = FaceSelectorHelper.GetFaceRectByLandmarks(LandmarkVm.LeftEye, LandmarkVm.RightEye,
                LandmarkVm.LeftMouth, LandmarkVm.RightMouth);
            _inactivityTimer.Stop();
            _isImageNotProcessed = false;
        }
    }
}
