/*
 * Drives the direction editor dialog: it holds the chosen VodiMotiondir and shows live frames as a
 * background image. Each frame passed to OnNewFrameCame is copied by DirectionEditorModel into a
 * reused bitmap and published through BackgroundFrame. The play/pause command stops that flow.
 */
using System.Windows.Input;
using System.Windows.Media.Imaging;
using AutoVPRSPlugin.Util;
using GUISDK.GuiEngine;
using Gardalor.GUI;
using GUISDK.Controls;
using static Localization.Strings.AutoVPRSPlugin;

namespace PlateRecognition.Client.Configurator.VitSettingsEditor.DirectionEditor
{
    [View(typeof(DirectionEditorView))]
    class DirectionEditorViewModel : ViewModelWithOkCancelOptions
    {
        private readonly DirectionEditorModel _model = new DirectionEditorModel();
        private bool _paused;

        public DirectionEditorViewModel(VodiMotiondir dir)
            : base(WindowPluginSettings.SetDirection, "")
        {
            PlayPauseCommand = new RelayCommand(PlayPauseStatusChange);
            Dir = dir;
            _paused = false;
        }

        public WriteableBitmap BackgroundFrame
        {
            get { return NotifyPropertyGet(() => BackgroundFrame); }
            set { NotifyPropertySet(() => BackgroundFrame, value); }
        }

        public VodiMotiondir Dir
        {
            get { return NotifyPropertyGet(() => Dir); }
            set { NotifyPropertySet(() => Dir, value); }
        }

        public ICommand PlayPauseCommand { get; }

        public void OnNewFrameCame(int width, int height, int offset, int stride, byte[] pixels, int bpp)
        {
            // Frames are dropped before reaching the model. The model writes into the same bitmap
            // it returned earlier, so copying first would change the shown image even while
            // paused.
            if (_paused)
                return;
            
            var wBmp = _model.OnNewFrameCame(width, height, offset, stride, pixels, bpp);

            if (wBmp != null)
                BackgroundFrame = wBmp;
        }

        private void PlayPauseStatusChange(object sender)
        {
            // The parameter is the toggle's checked state, unboxed directly: true pauses and false
            // resumes, while a null parameter throws.
            bool check = (bool)sender ;

            if (check == true)
            {
                _paused = true;
            }
            else
            {
                _paused = false;
            }

        }
    }
}
