/*
 * Backs the catalog settings view. It wraps the cars from the supplied settings in a
 * RayCatalogModel and exposes a command that lets the user pick a CSV file to load. A successful
 * read replaces the model's car list. When the reader throws InvalidOperationException, the list
 * is emptied and InvalidCatalogFormat becomes true for the view. EditSettings later turns the
 * model back into CatalogSettings, so whatever list the model holds when the dialog closes is what
 * gets saved.
 */
using System.Windows.Input;
using Gardalor.GUI;
using Microsoft.Win32;
using Localization;
using Strings = Localization.Strings;
using GUISDK.Controls;
using System.ComponentModel;
using System;
using System.Collections.Generic;

namespace RayPlugin
{
    internal class CatalogSettingsViewModel : INotifyPropertyChanged
    {
        private bool _invalidCatalogFormat;
        private ICommand _openFileCommand;
        private RayCatalogModel _catalogSettingsModel;

        public ICommand OpenFileCommand
        {
            get { return _openFileCommand; }
            set { _openFileCommand = value; }
        }
        public RayCatalogModel CatalogSettingsModel
        {
            get { return _catalogSettingsModel; }
            set { _catalogSettingsModel = value; }
        }
        public bool InvalidCatalogFormat
        {
            get
            {
                return _invalidCatalogFormat;
            }

            set
            {
                // Equal values return early, so PropertyChanged fires only on a real change.
                if (value == _invalidCatalogFormat) return;

                _invalidCatalogFormat = value;
                OnPropertyChanged();
            }
        }

        public CatalogSettingsViewModel(CatalogSettings settings)
        {
            // The model starts with the same list instance as the passed settings. Loading a file
            // assigns a new list and does not edit this one.
            CatalogSettingsModel = new RayCatalogModel
            {
                Cars = settings.Cars
            };

            // The field already defaults to false, so the equality check means this raises no
            // notification.
            InvalidCatalogFormat = false;
            
            OpenFileCommand = new RelayCommand(ChoosePath);
        }

        private void ChoosePath(object p)
        {
            OpenFileDialog dlg = new OpenFileDialog
            {
                CheckPathExists = true,
                Title = Strings.Plugins.Integration.Ray.Settings.OpenFileTitle,
                Filter = @"Csv Files (*.csv)|*.csv"
            };

            bool? result = dlg.ShowDialog();
            // A cancelled dialog returns false or null, and either leaves the current catalog
            // untouched.
            if (result != true)
                return;

            var converter = new RayCarCatalogReader();

            try
            {
                var cars = converter.ReadCars(dlg.FileName);
                // Assigning through the model's setter raises its PropertyChanged, so bound views
                // show the new list.
                CatalogSettingsModel.Cars = cars;
                InvalidCatalogFormat = false;
            }
            catch (InvalidOperationException exc)
            {
                // Only InvalidOperationException is handled here. A bad file leaves an empty
                // catalog rather than the previous one.
                InvalidCatalogFormat = true;
                CatalogSettingsModel.Cars = new List<Car>();
                RayPluginDefinition.Logger.LogInfoException(exc, "Ошибка при загрузки каталога автомобилей");
            }
        }

        protected virtual void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        public event PropertyChangedEventHandler PropertyChanged;
    }
}
