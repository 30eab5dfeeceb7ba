/*
 * View model for one photo of a face record. It decodes the pattern's compressed frame into Photo
 * and builds a FaceSelectorVm for the same frame, sized by the given image dimensions. It raises
 * OnMarkedToRemove with itself when its remove command runs, leaving removal to the subscriber.
 * PhotoState is kept in step with the selector's state.
 */
using System;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using Gardalor.GUI;
using FaceRecognition.Client.Common;
using FaceRecognition.Common;
using GUISDK.Helpers;
using RelayCommand = GUISDK.Controls.RelayCommand;

namespace FaceRecognition.Client.FaceDatabase
{
    internal class FacePhotoVm : BaseViewModel
    {
        public event Action<FacePhotoVm> OnMarkedToRemove;

        public FacePhotoVm(FacePattern pattern, FaceRecord faceRecord, FaceDatabaseClientCache cache,
            FacePhotoState photoState, int imageWidth, int imageHeight)
        {
            FacePattern = pattern;
            Photo = pattern.CompressedFrame.GetDecompressedImage();
            PhotoState = photoState;
            // Any state other than Exists counts as a new photo, and this is fixed at
            // construction.
            NewPhoto = photoState != FacePhotoState.Exists;
            MarkPhotoToRemoveCommand = new RelayCommand(OnMarkToRemove);
            CanDelete = true;
            var faceSelectorHelper = new FaceSelectorHelper(imageWidth, imageHeight);
            // The selector receives PhotoState from the property set above, because that setter
            // skipped the selector while FaceSelectorVm was still null.
            FaceSelectorVm = new FaceSelectorVm(cache, faceRecord, pattern.CompressedFrame,
                Photo, faceSelectorHelper)
            {
                PhotoState = PhotoState,
                IsRecognizableFace = pattern.BinaryIndex.IsRecognizableFace
            };
        }

        /// <summary>
        /// Copy constructor that reuses the source's selector, pattern and photo, and binds a new
        /// remove command to this instance. It leaves NewPhoto false and IsMainPhoto at its
        /// default, and does not carry over OnMarkedToRemove subscribers.
        /// </summary>
        public FacePhotoVm(FacePhotoVm copyVm)
        {
            FaceSelectorVm = copyVm.FaceSelectorVm;
            FacePattern = copyVm.FacePattern;
            Photo = copyVm.Photo;
            PhotoState = copyVm.PhotoState;
            MarkPhotoToRemoveCommand = new RelayCommand(OnMarkToRemove);
            CanDelete = copyVm.CanDelete;
        }

        public FacePattern FacePattern { get; }

        public FaceSelectorVm FaceSelectorVm { get; }

        public bool NewPhoto { get; }

        public BitmapFrame Photo
        {
            get { return NotifyPropertyGet(() => Photo); }
            set { NotifyPropertySet(() => Photo, value); }
        }

        public FacePhotoState PhotoState
        {
            get { return NotifyPropertyGet(() => PhotoState); }
            set
            {
                NotifyPropertySet(() => PhotoState, value);
                // The null check matters in the main constructor, where PhotoState is assigned
                // before FaceSelectorVm exists.
                if (FaceSelectorVm == null)
                    return;
                FaceSelectorVm.PhotoState = value;
            }
        }

        public bool CanDelete
        {
            get { return NotifyPropertyGet(() => CanDelete); }
            set { NotifyPropertySet(() => CanDelete, value); }
        }

        public bool IsMainPhoto
        {
            get { return NotifyPropertyGet(() => IsMainPhoto); }
            set { NotifyPropertySet(() => IsMainPhoto, value); }
        }

        public ICommand MarkPhotoToRemoveCommand
        {
            get { return NotifyPropertyGet(() => MarkPhotoToRemoveCommand); }
            set { NotifyPropertySet(() => MarkPhotoToRemoveCommand, value); }
        }

        private void OnMarkToRemove(object o = null)
        {
            OnMarkedToRemove?.Invoke(this);
        }
    }
}
