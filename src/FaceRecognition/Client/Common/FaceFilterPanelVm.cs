using System.Windows.Media.Imaging;
using GUISDK.GuiEngine;
using GUISDK.Helpers;

namespace FaceRecognition.Client.Common
{
    /// <summary>
    /// The face photo filter of the face database and of the face report: the photo searched for, its face index
    /// (what the search compares) and the similarity the search asks for.
    /// </summary>
    internal class FaceFilterPanelVm : BaseViewModel
    {
        private readonly FaceDatabaseClientCache _faceDatabaseClientCache;
        private readonly IWindowPresenter _windowPresenter;

        public FaceFilterPanelVm(FaceDatabaseClientCache faceDatabaseClientCache, IWindowPresenter windowPresenter)
        {
            _faceDatabaseClientCache = faceDatabaseClientCache;
            _windowPresenter = windowPresenter;
            UnknownFaceThreshold = 0;
            LandmarksInfoText = string.Empty;
        }

        public BitmapSource FacePhoto
        {
            get { return NotifyPropertyGet(() => FacePhoto); }
            private set { NotifyPropertySet(() => FacePhoto, value); }
        }

        /// <summary>The face index of the photo; null while none is loaded.</summary>
        public byte[] SearchIndex
        {
            get { return NotifyPropertyGet(() => SearchIndex); }
            private set { NotifyPropertySet(() => SearchIndex, value); }
        }

        /// <summary>Similarity percent a record must reach to be found by the photo.</summary>
        public int UnknownFaceThreshold
        {
            get { return NotifyPropertyGet(() => UnknownFaceThreshold); }
            set { NotifyPropertySet(() => UnknownFaceThreshold, value); }
        }

        public bool IsFacePhotoLoaded => SearchIndex != null;

        /// <summary>A photo without a face index is not processed yet; no photo needs no processing.</summary>
        public bool IsImageProcessed => FacePhoto == null || SearchIndex != null;

        public bool IsLandmarkError => FacePhoto != null && SearchIndex == null && !string.IsNullOrEmpty(LandmarksInfoText);

        public string LandmarksInfoText
        {
            get { return NotifyPropertyGet(() => LandmarksInfoText); }
            set { NotifyPropertySet(() => LandmarksInfoText, value); }
        }

        public void SetFacePhoto(BitmapSource photo, byte[] index)
        {
            FacePhoto = photo;
            SearchIndex = index;
            LandmarksInfoText = string.Empty;
        }

        public void ClearFacePhoto()
        {
            FacePhoto = null;
            SearchIndex = null;
            LandmarksInfoText = string.Empty;
        }
    }
}
