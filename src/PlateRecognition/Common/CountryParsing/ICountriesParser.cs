/*
 * Country data source: the full country list, template bytes looked up by country and template
 * codes, and stencils per country.
 */
using System.Collections.Generic;

namespace PlateRecognition.Common.CountryParsing
{
    public interface ICountriesParser
    {
        List<Country> GetAllCountries { get; }
        byte[] GetTemplateBytes(string countryCode, string templateCode);
        List<Stencil> GetTemplatesForCountry(Country country);
    }
}
