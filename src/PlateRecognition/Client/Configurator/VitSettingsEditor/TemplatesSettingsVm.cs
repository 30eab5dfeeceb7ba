/*
 * Edits which countries, and which template numbers within each country, are enabled. The
 * constructor keeps the previously checked countries. UpdateCountriesFromParser must be called
 * next: it builds a CountryWithTemplates for each country, applies the saved checks and selects
 * the first country so Templates shows its entries. GetCheckedCountriesWithTemplates turns the
 * checks back into AutoVPRSCountry records. Validation marks CountriesWithTemplates invalid, which
 * disables OK, while any selected country has no checked template.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using AutoVPRSPlugin;
using GUISDK.GuiEngine;
using static Localization.Strings.AutoVPRSPlugin;

namespace PlateRecognition.Client.Configurator.VitSettingsEditor
{
	[View(typeof(TemplatesSettingsEditor))]
	internal class TemplatesSettingsVm : ViewModelWithOkCancelOptions
	{
		/// <summary>
		/// Never null; AddCountriesAndTemplates reads it to pre-check countries and templates.
		/// </summary>
		private readonly List<AutoVPRSCountry> _checkedCountries;

		/// <summary>
		/// Null until UpdateCountriesFromParser sets it; Copy and AddCountriesAndTemplates use it.
		/// </summary>
		private IReadOnlyList<VitCountry> _countries;

		public TemplatesSettingsVm(List<AutoVPRSCountry> checkedCountries) : base(WindowPluginSettings.Country, "")
		{
			CountriesWithTemplates = new ObservableCollection<CountryWithTemplates>();
			// A null argument gives an empty list, and so does a null result from DeepCopy.
			_checkedCountries = (checkedCountries != null ? DeepCopyHelper.DeepCopy(checkedCountries) : null) ?? new List<AutoVPRSCountry>();
		}

		public ObservableCollection<CountryWithTemplates> CountriesWithTemplates
		{
			get => NotifyPropertyGet(() => CountriesWithTemplates);
			set => NotifyPropertySet(() => CountriesWithTemplates, value);
		}

		public ObservableCollection<AutoTemplate> Templates
		{
			get => NotifyPropertyGet(() => Templates);
			set => NotifyPropertySet(() => Templates, value);
		}

		/// <summary>
		/// Templates becomes the selected country's own collection, so checking a template in the
		/// list changes that country directly. A null value leaves Templates and SelectedTemplate
		/// unchanged.
		/// </summary>
		public CountryWithTemplates SelectedCountry
		{
			get => NotifyPropertyGet(() => SelectedCountry);
			set
			{
				NotifyPropertySet(() => SelectedCountry, value);
				if (value == null)
				{
					return;
				}

				Templates = SelectedCountry.AutoTemplates;
				SelectedTemplate = Templates.FirstOrDefault();
			}
		}

		public AutoTemplate SelectedTemplate
		{
			get => NotifyPropertyGet(() => SelectedTemplate);
			set => NotifyPropertySet(() => SelectedTemplate, value);
		}

		/// <summary>
		/// The copy is built from the current checks, not from the constructor argument, so unsaved
		/// changes carry over; the same list serves as both its preselection and its
		/// selectedCountries.
		/// </summary>
		public TemplatesSettingsVm Copy()
		{
			List<AutoVPRSCountry> countriesWithTemplates = GetCheckedCountriesWithTemplates();
			var copy = new TemplatesSettingsVm(countriesWithTemplates);
			copy.UpdateCountriesFromParser(DeepCopyHelper.DeepCopy(_countries), countriesWithTemplates);
			return copy;
		}

		/// <summary>
		/// Runs two passes. AddCountriesAndTemplates pre-checks from the constructor list, matching
		/// DllName without regard to case. The loop then applies selectedCountries with an exact
		/// DllName match, and only to countries found there. For example, an entry listing
		/// templates 1 and 3 against a country with templates 1, 2 and 3 leaves 1 and 3 checked and
		/// 2 unchecked. SetIsSelected raises no TemplateCheckedChanged.
		/// </summary>
		public void UpdateCountriesFromParser(IReadOnlyList<VitCountry> countries, List<AutoVPRSCountry> selectedCountries)
		{
			_countries = countries;
			AddCountriesAndTemplates();
			SelectedCountry = CountriesWithTemplates.FirstOrDefault();
			foreach (CountryWithTemplates country in CountriesWithTemplates)
			{
				AutoVPRSCountry selectedCountry = selectedCountries.FirstOrDefault(
					c => c.DllName == country.Country.DllName
				);
				if (selectedCountry == null)
				{
					continue;
				}

				country.IsSelected = true;
				foreach (AutoTemplate template in country.AutoTemplates)
				{
					template.SetIsSelected(
						selectedCountry.AutoTemplates.Exists(
							templateNumber => templateNumber == template.TemplateNumber
						)
					);
				}
			}

			ValidateCountriesTemplates();
		}

		/// <summary>
		/// A selected country with no checked templates is still returned, with an empty
		/// AutoTemplates list. The order follows the sorted CountriesWithTemplates.
		/// </summary>
		public List<AutoVPRSCountry> GetCheckedCountriesWithTemplates()
		{
			var countries = new List<AutoVPRSCountry>();
			var selectedCountries = CountriesWithTemplates.Where(country => country.IsSelected);
			foreach (CountryWithTemplates country in selectedCountries)
			{
				var autoVprsCountry = new AutoVPRSCountry
				{
					DllName = country.Country.DllName,
					FeatureId = country.Country.FeatureId,
					AutoTemplates = new List<int>()
				};
				var selectedTemplates = country.AutoTemplates.Where(template => template.IsSelected);
				foreach (AutoTemplate template in selectedTemplates)
				{
					autoVprsCountry.AutoTemplates.Add(template.TemplateNumber);
				}

				countries.Add(autoVprsCountry);
			}

			return countries;
		}

		protected override bool CanProcessOk(object o)
		{
			return AreAllPropertiesValid;
		}

		/// <summary>
		/// Countries that are not selected are ignored. When no country is selected, All returns
		/// true and the property is valid.
		/// </summary>
		private void ValidateCountriesTemplates()
		{
			bool allSelectedCountriesWithSelectedTemplates = CountriesWithTemplates.Where(c => c.IsSelected)
				.All(country => country.AutoTemplates.Any(template => template.IsSelected));
			if (allSelectedCountriesWithSelectedTemplates)
			{
				MarkPropertyValid(() => CountriesWithTemplates);
				return;
			}

			MarkPropertyInvalid(() => CountriesWithTemplates, Localization.Strings.Plugins.HardHatDetection.AlertsCountHint);
		}

		private void AddCountriesAndTemplates()
		{
			foreach (VitCountry country in _countries)
			{
				// Prefixes the head name in parentheses: head "H" and name "N" give "(H) N". The
				// Contains check keeps a second run over the same VitCountry objects from adding
				// the prefix twice.
				bool countryHasHead = !string.IsNullOrEmpty(country.CountryHeadName);
				bool hasHeadInName = country.CountryName.Contains("(" + country.CountryHeadName + ")"); // crutch
				if (countryHasHead && !hasHeadInName)
				{
					string head = "(" + country.CountryHeadName + ") ";
					country.CountryName = head + country.CountryName;
				}

				var countryWithTemplates = new CountryWithTemplates(country);
				foreach (AutoTemplate template in countryWithTemplates.AutoTemplates)
				{
					// Uses the first checked entry whose DllName matches ignoring case. A country
					// with no entry yields false through the null-coalescing fallback.
					bool templateIsSelected = _checkedCountries
					  .FirstOrDefault(c => c.DllName.ToLowerInvariant().Equals(country.DllName.ToLowerInvariant(), StringComparison.InvariantCulture))
					  ?.AutoTemplates.Contains(template.TemplateNumber) ?? false;
					template.SetIsSelected(templateIsSelected);
				}

				countryWithTemplates.IsSelected = _checkedCountries
					.Any(c => string.Equals(c.DllName, country.DllName, StringComparison.OrdinalIgnoreCase));

				// Each change in a country's validity reruns the selected-template check.
				countryWithTemplates.AreAllPropertiesValidChanged += ValidateCountriesTemplates;

				CountriesWithTemplates.Add(countryWithTemplates);
			}

			SortCountriesByName();
		}

		/// <summary>
		/// Sorts by CountryName after the head prefix is applied, so countries with the same head
		/// end up together.
		/// </summary>
		private void SortCountriesByName()
		{
			var countriesWithTemplates = CountriesWithTemplates.ToList();
			countriesWithTemplates = countriesWithTemplates.OrderBy(x => x.Country.CountryName).ToList();
			// Moves each item into its sorted place instead of rebuilding the collection; the last
			// item needs no move once the others are placed. For example, [C,A,B] becomes [A,C,B]
			// at i=0, then [A,B,C] at i=1.
			for (int i = 0; i < countriesWithTemplates.Count - 1; i++)
			{
				CountriesWithTemplates.Move(CountriesWithTemplates.IndexOf(countriesWithTemplates[i]), i);
			}
		}
	}
}
