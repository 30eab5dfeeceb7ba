/*
 * Represents one selectable template of a country, with its number and image. Changing IsSelected
 * directly raises TemplateCheckedChanged, while SetIsSelected changes the selection without
 * raising it, so selections loaded from settings stay silent.
 */
using System;
using System.Windows.Media.Imaging;
using GUISDK.Helpers;

namespace PlateRecognition.Client.Configurator.VitSettingsEditor
{
	internal class AutoTemplate : BaseViewModel
	{
		public event Action TemplateCheckedChanged;

		public int TemplateNumber { get; set; }

		public BitmapSource TemplateImage { get; set; }

		private bool _needNotifyIsSelectedChanged = true;

		public bool IsSelected
		{
			get => NotifyPropertyGet(() => IsSelected);
			set
			{
				// Assigning the current value does nothing: there is no notification and no event.
				if (value == IsSelected)
				{
					return;
				}

				NotifyPropertySet(() => IsSelected, value);
				if (_needNotifyIsSelectedChanged)
				{
					TemplateCheckedChanged?.Invoke();
				}
			}
		}

		public void SetIsSelected(bool isSelected)
		{
			_needNotifyIsSelectedChanged = false;
			IsSelected = isSelected;
			_needNotifyIsSelectedChanged = true;
		}
	}
}
