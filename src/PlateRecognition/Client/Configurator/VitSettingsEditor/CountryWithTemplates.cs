/*
 * Pairs a VitCountry with a selection flag and an observable collection built from the country's
 * AutoTemplates. The constructor replaces the default empty collection, so the list holds the
 * templates the country had when the object was built.
 */
using System.Collections.ObjectModel;
using AutoVPRSPlugin;
using GUISDK.Helpers;

namespace PlateRecognition.Client.Configurator.VitSettingsEditor
{
	internal class CountryWithTemplates : BaseViewModel
	{
		public VitCountry Country { get; set; }

		public ObservableCollection<AutoTemplate> AutoTemplates { get; set; } = new ObservableCollection<AutoTemplate>();

		public bool IsSelected
		{
			get => NotifyPropertyGet(() => IsSelected);
			set
			{
				if (value == IsSelected)
				{
					return;
				}

				NotifyPropertySet(() => IsSelected, value);
			}
		}

		public CountryWithTemplates(VitCountry country)
		{
			Country = country;
			AutoTemplates = new ObservableCollection<AutoTemplate>(Country.AutoTemplates);
		}
	}
}
