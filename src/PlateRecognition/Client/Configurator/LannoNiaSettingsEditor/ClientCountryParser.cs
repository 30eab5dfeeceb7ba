/*
 * ICountriesParser backed by a dictionary supplied at construction, which maps each Country to its
 * stencils keyed by template id.
 */
using PlateRecognition.Common.CountryParsing;

using System.Collections.Generic;
using System.Linq;

namespace PlateRecognition.Client.Configurator.LannoNiaSettingsEditor
{
    public class ClientCountryParser : ICountriesParser
    {
        /// <summary>
        /// <country, <templateID, Stencil>>
        /// </summary>
        private readonly Dictionary<Country, Dictionary<string, Stencil>> _availableCountries;

	    public ClientCountryParser(Dictionary<Country, Dictionary<string, Stencil>> availiableCountries)
        {
            // The dictionary is kept by reference, so later changes by the caller show up here.
            _availableCountries = availiableCountries;
        }

        /// <summary>
        /// A new list of keys is built on each access.
        /// </summary>
        public List<Country> GetAllCountries => _availableCountries.Keys.ToList();

        public byte[] GetTemplateBytes(string countryCode, string templateCode)
        {
            return null;
        }

        public List<Stencil> GetTemplatesForCountry(Country country)
        {
            // An unknown country yields an empty list, not null.
            if (_availableCountries.TryGetValue(country, out var templatesInCountry))
            {
                return templatesInCountry.Values.ToList();
            }

            return new List<Stencil>();
        }
    }
}
