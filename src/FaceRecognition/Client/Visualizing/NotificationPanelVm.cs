/*
 * View model for a notification panel. It exposes warning, error and help text, plus
 * module-initialization, cache-loading, replication and complete-database-update state with its
 * progress and counts, all stored through BaseViewModel's NotifyPropertyGet and NotifyPropertySet.
 * Its one command raises a static event and then calls the face context's presenter with
 * ShowFaceDatabase(true). Because the event is static, every live panel clears its
 * CompleteDatabaseUpdateFinished flag when any one of them runs the command. Each instance
 * subscribes in its constructor and must be disposed to unsubscribe.
 */
using System;
using System.Linq.Expressions;
using Gardalor.GUI;
using FaceRecognition.Client.Common;
using GUISDK.Helpers;
using RelayCommand = GUISDK.Controls.RelayCommand;

namespace FaceRecognition.Client.Visualizing
{
    internal class NotificationPanelVm : BaseViewModel, IDisposable
    {
        private readonly IFaceContext _faceContext;

        public NotificationPanelVm(IFaceContext faceContext)
        {
            _faceContext = faceContext;
            // The static event holds a reference to this instance until Dispose removes the
            // handler.
            OpenedDbAfterUpdate += OnOpenedDbAfterUpdate;
            OpenDbWithFilterCommand = new RelayCommand(OpenFaceDatabaseWithFilter);
        }

        public string WarningText
        {
            get { return NotifyPropertyGet(() => WarningText); }
            set
            {
                NotifyPropertySet(() => WarningText, value); 
            }
        }

        public bool ModuleInitializing
        {
            get { return NotifyPropertyGet(() => ModuleInitializing); }
            set { NotifyPropertySet(() => ModuleInitializing, value); }
        }

        public bool CacheLoading
        {
            get { return NotifyPropertyGet(() => CacheLoading); }
            set { NotifyPropertySet(() => CacheLoading, value); }
        }

        public bool StorageReplicating
        {
            get { return NotifyPropertyGet(() => StorageReplicating); }
            set { NotifyPropertySet(() => StorageReplicating, value); }
        }

        public double CacheLoadingProgress
        {
            get { return NotifyPropertyGet(() => CacheLoadingProgress); }
            set { NotifyPropertySet(() => CacheLoadingProgress, value); }
        }

        public bool CompleteDatabaseUpdating
        {
            get { return NotifyPropertyGet(() => CompleteDatabaseUpdating); }
            set { NotifyPropertySet(() => CompleteDatabaseUpdating, value); }
        }

        public double CompleteDatabaseUpdateProgress
        {
            get { return NotifyPropertyGet(() => CompleteDatabaseUpdateProgress); }
            set { NotifyPropertySet(() => CompleteDatabaseUpdateProgress, value); }
        }

        public int CompleteUpdateFailedCount
        {
            get { return NotifyPropertyGet(() => CompleteUpdateFailedCount); }
            set { NotifyPropertySet(() => CompleteUpdateFailedCount, value); }
        }

        public int CompleteUpdatedCount
        {
            get { return NotifyPropertyGet(() => CompleteUpdatedCount); }
            set { NotifyPropertySet(() => CompleteUpdatedCount, value); }
        }

        public int CompleteUpdateTotalCount
        {
            get { return NotifyPropertyGet(() => CompleteUpdateTotalCount); }
            set { NotifyPropertySet(() => CompleteUpdateTotalCount, value); }
        }

        public bool CompleteDatabaseUpdateFinished
        {
            get { return NotifyPropertyGet(() => CompleteDatabaseUpdateFinished); }
            set { NotifyPropertySet(() => CompleteDatabaseUpdateFinished, value); }
        }

        public string ErrorMsg
        {
            get { return NotifyPropertyGet(() => ErrorMsg); }
            set { NotifyPropertySet(() => ErrorMsg, value); }
        }
        public string HelpMsg
        {
            get { return NotifyPropertyGet(() => HelpMsg); }
            set { NotifyPropertySet(() => HelpMsg, value); }
        }
        
        public System.Windows.Input.ICommand OpenDbWithFilterCommand { get; }
        private void OpenFaceDatabaseWithFilter(object obj)
        {
            // Raised before the database is shown, so every subscribed panel, this one included,
            // has reset its finished flag first.
            OpenedDbAfterUpdate?.Invoke();
            _faceContext.DatabasePresenter.ShowFaceDatabase(true);
        }

        /// <summary>
        /// One event shared by all instances: a single invocation reaches every panel not yet
        /// disposed.
        /// </summary>
        private static event Action OpenedDbAfterUpdate;
        private void OnOpenedDbAfterUpdate()
        {
           CompleteDatabaseUpdateFinished = false;
        }

        public void Dispose()
        {
            // Without this, the static event keeps the view model reachable, and it goes on
            // reacting to other panels' commands.
            OpenedDbAfterUpdate -= OnOpenedDbAfterUpdate;
        }
    }
}
