using System;
using System.Windows.Input;
using GUISDK.Helpers;
using RelayCommand = GUISDK.Controls.RelayCommand;

namespace FaceRecognition.Client.Common
{
    /// <summary>
    /// The face selector's photo menu: each command raises the event the record editor handles (FaceDatabaseRecordVm
    /// subscribes to them); deleting and marking as main are enabled as the editor sets them.
    /// </summary>
    internal sealed class FaceMenuVm : BaseViewModel
    {
        public FaceMenuVm()
        {
            FindPhotoDuplicatesCommand = new RelayCommand(o => PhotoDuplicatesFinding?.Invoke());
            FindFaceCommand = new RelayCommand(o => FaceFinding?.Invoke());
            ReplacePhotoCommand = new RelayCommand(o => PhotoReplacing?.Invoke());
            RemovePhotoCommand = new RelayCommand(o => PhotoRemoving?.Invoke(), o => CanDeletePhoto);
            ExportPhotoCommand = new RelayCommand(o => PhotoExporting?.Invoke());
            MarkPhotoAsMainCommand = new RelayCommand(o => MarkingPhotoAsMain?.Invoke(), o => CanMarkPhotoAsMain);
        }

        public event Action PhotoDuplicatesFinding;
        public event Action FaceFinding;
        public event Action PhotoReplacing;
        public event Action PhotoRemoving;
        public event Action PhotoExporting;
        public event Action MarkingPhotoAsMain;

        public ICommand FindPhotoDuplicatesCommand { get; }
        public ICommand FindFaceCommand { get; }
        public ICommand ReplacePhotoCommand { get; }
        public ICommand RemovePhotoCommand { get; }
        public ICommand ExportPhotoCommand { get; }
        public ICommand MarkPhotoAsMainCommand { get; }

        /// <summary>Set by the selector: the photo is rejected or its face not recognizable.</summary>
        public bool IsRecognizableFace { get => NotifyPropertyGet(() => IsRecognizableFace); set => NotifyPropertySet(() => IsRecognizableFace, value); }

        public bool CanDeletePhoto { get => NotifyPropertyGet(() => CanDeletePhoto); set => NotifyPropertySet(() => CanDeletePhoto, value); }

        public bool CanMarkPhotoAsMain { get => NotifyPropertyGet(() => CanMarkPhotoAsMain); set => NotifyPropertySet(() => CanMarkPhotoAsMain, value); }
    }
}
