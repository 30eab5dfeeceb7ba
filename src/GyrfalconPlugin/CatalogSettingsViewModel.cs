/*
 * Backs the catalog settings panel: it wraps the given settings' car list in a CatalogModel, and
 * its open-file command lets the user pick a CSV file whose cars replace that list, with
 * InvalidCatalogFormat telling the view whether the last load failed.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows.Input;
using Gardalor.GUI;
using GUISDK.Controls;
using Localization;
using Strings = Localization.Strings;
using Microsoft.Win32;

namespace GyrfalconPlugin
{
	internal class CatalogSettingsViewModel : INotifyPropertyChanged
	{
		private bool _invalidCatalogFormat;
		public ICommand OpenFileCommand { get; set; }

		public CatalogModel CatalogSettingsModel { get; set; }

		public bool InvalidCatalogFormat
		{
			get { return _invalidCatalogFormat; }
			set
			{
				// Raising only on a real change keeps the constructor's assignment of false
				// silent.
				if (value == _invalidCatalogFormat)
				{
					return;
				}

				_invalidCatalogFormat = value;
				RaisePropertyChanged();
			}
		}

		public CatalogSettingsViewModel(CatalogSettings settings)
		{
			CatalogSettingsModel = new CatalogModel {Cars = settings.Cars};
			InvalidCatalogFormat = false;
			OpenFileCommand = new RelayCommand(DisplayDialog);
		}

		private void DisplayDialog(object sender)
		{
			var dialog = new OpenFileDialog
			{
				CheckPathExists = true,
				Title = Strings.Plugins.Integration.Gyrfalcon.Settings.OpenFileTitle,
				Filter = "Csv Files (*.csv)|*.csv"
			};
			bool? result = dialog.ShowDialog();

			// A cancelled or closed dialog leaves the current catalog and the error flag as they
			// were.
			if (!result.HasValue || !result.Value)
			{
				return;
			}

			var catalogReader = new CarCatalogReader();
			try
			{
				CatalogSettingsModel.Cars = catalogReader.LoadCars(dialog.FileName);
				InvalidCatalogFormat = false;
			}
			catch (InvalidOperationException e)
			{
				// On a load error the list becomes empty, so the view shows no cars rather than
				// the previous catalog.
				InvalidCatalogFormat = true;
				CatalogSettingsModel.Cars = new List<Car>();
				GyrfalconPluginDefinition.Logger.LogInfoException(e, "Ошибка при загрузки каталога автомобилей");
			}
		}

		public event PropertyChangedEventHandler PropertyChanged;

		protected virtual void RaisePropertyChanged([CallerMemberName] string propertyName = null)
		{
			PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
		}
	}
}
