/*
 * A WPF control and its view model show a list of face photos, limited to five. The view model
 * keeps the list, the selected photo and the previews through the base class's notifying get/set
 * helpers. Choosing a photo and running the add command both raise SelectedFacePhotoVmChanged, and
 * the add command then raises PhotoAdding, leaving the adding itself to subscribers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using Gardalor.GUI;
using GUISDK.Helpers;
using RelayCommand = GUISDK.Controls.RelayCommand;

namespace FaceRecognition.Client.FaceDatabase
{
    internal partial class RoundedPhotoList : UserControl
    {
        public RoundedPhotoList()
        {
            InitializeComponent();
        }
    }

    internal class RoundedPhotoListVm : BaseViewModel
    {
        #region Events

        public event Action<FacePhotoVm> SelectedFacePhotoVmChanged;

        public event Action PhotoAdding;

        #endregion

        #region Fields

        private const int MaxPhotosCount = 5;

        #endregion

        public RoundedPhotoListVm(List<FacePhotoVm> photos)
        {
            PhotoList = photos;
            // An empty list leaves the selection null.
            SelectedFacePhotoVm = PhotoList.FirstOrDefault();
            AddPhotoCommand = new RelayCommand(AddPhoto);
        }

        public System.Windows.Input.ICommand AddPhotoCommand { get; }
        /// <summary>
        /// Becomes true once the list reaches five photos: with 4 it is false, with 5 it is true.
        /// </summary>
        public bool IsPhotosCountExceeded => PhotoList.Count >= MaxPhotosCount;

        public FacePhotoVm SelectedFacePhotoVm
        {
            get => NotifyPropertyGet(() => SelectedFacePhotoVm);
            set
            {
                NotifyPropertySet(() => SelectedFacePhotoVm, value);
                // The event fires on every assignment, even when the value is unchanged.
                SelectedFacePhotoVmChanged?.Invoke(value);
            }
        }

        public List<FacePhotoVm> PhotoList
        {
            get => NotifyPropertyGet(() => PhotoList);
            set => NotifyPropertySet(() => PhotoList, value);
        }

        public List<BitmapFrame> Previews
        {
            get => NotifyPropertyGet(() => Previews);
            set => NotifyPropertySet(() => Previews, value);
        }

        private void AddPhoto(object obj)
        {
            // Falls back to the first photo when nothing is selected, so with an empty list
            // subscribers get null.
            SelectedFacePhotoVmChanged?.Invoke(SelectedFacePhotoVm ?? PhotoList.FirstOrDefault());
            PhotoAdding?.Invoke();
        }
    }
}
