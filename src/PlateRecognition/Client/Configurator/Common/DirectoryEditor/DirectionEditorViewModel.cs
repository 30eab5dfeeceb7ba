/*
 * View model for a direction editor that shows live video frames as a background under a
 * motion-direction value. Frames passed to OnNewFrameCame go through DirectionEditorModel, which
 * reuses one WriteableBitmap while the frame size stays the same. The result is exposed as
 * BackgroundFrame with change notification. The play/pause command sets a paused flag, and while
 * it is set incoming frames are dropped, so the last shown frame stays on screen.
 */
using System;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using Gardalor.GUI;
using GUISDK.Controls;
using AutoVPRSPlugin.Util;

namespace PlateRecognition.Client.Configurator.Common.DirectoryEditor
{
	using System.ComponentModel;

	public class DirectionEditorViewModel : INotifyPropertyChanged
	{
		public WriteableBitmap BackgroundFrame
		{
			get => _backgroundFrame;
			set
			{
				// The model returns the same bitmap object while the size is unchanged, so this
				// notification fires only when a new bitmap is created. Later frames rewrite the
				// pixels in place in the bitmap the view already shows.
				if (!Equals (_backgroundFrame, value))
				{
					_backgroundFrame = value;
					OnPropertyChanged ("BackgroundFrame");
				}
			}
		}

		public VodiMotiondir Dir
		{
			get => _dir;
			set
			{
				if (!Equals (_dir, value))
				{
					_dir = value;
					OnPropertyChanged ("Dir");
				}
			}
		}

		public ICommand PlayPauseCommand => _playPauseCommand;

		public DirectionEditorViewModel (VodiMotiondir dir, bool useOnlyVerticalDirections)
		{
			_playPauseCommand = new RelayCommand (PlayPauseStatusChange, o => true);
			_isOnlyVerticalDirections = useOnlyVerticalDirections;
			Dir = dir;
		}

		public bool IsOnlyVerticalDirections
		{
			get => _isOnlyVerticalDirections;
			set
			{
				_isOnlyVerticalDirections = value;
				OnPropertyChanged ("IsOnlyVerticalDirections");
			}
		}

		public event PropertyChangedEventHandler PropertyChanged;

		protected virtual void OnPropertyChanged (string propertyName)
		{
			PropertyChanged?.Invoke (this, new PropertyChangedEventArgs (propertyName));
		}

		private readonly DirectionEditorModel _model = new DirectionEditorModel ();


		/// <summary>
		/// Подложка для отрисовки направления
		/// </summary>
		private WriteableBitmap _backgroundFrame;
		/// <summary>
		/// Направление
		/// </summary>
		private VodiMotiondir _dir;
		/// <summary>
		///     Поступление нового кадра
		/// </summary>
		/// <param name="width">Ширина кадра</param>
		/// <param name="height">Высота кадра</param>
		public void OnNewFrameCame (int width, int height, int offset, int stride, byte[] pixels, int bpp)
		{
			if (!_paused)
			{
				var res = _model.OnNewFrameCame (width, height, offset, stride, pixels, bpp);
				if (res!=null)
				{
					BackgroundFrame = res;
				}		
			}
		}



		private readonly ICommand _playPauseCommand;

		/// <summary>
		///     Поставить на паузу
		/// </summary>
		/// <param name="sender"></param>
		private void PlayPauseStatusChange (Object sender)
		{
			// The command parameter must be a bool: true pauses and false resumes. Any other type
			// throws on the cast.
			var para = (bool)sender;
			_paused = para;
		}

		private bool _paused;
		private bool _isOnlyVerticalDirections;
	}
}
