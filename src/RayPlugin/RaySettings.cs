/*
 * Serializable pair of connection and catalog settings, stored as the plugin's general settings.
 * The parameterless constructor supplies defaults for both, and the other stores the given
 * instances without copying. Both fields are readonly, so accepting new settings means building a
 * new RaySettings.
 */
using System;
using System.Runtime.Serialization;

namespace RayPlugin
{
    [Serializable]
    internal class RaySettings
    {
        [OptionalField]
        private readonly CatalogSettings _catalogSettings;
        [OptionalField]
        private readonly ConnectionSettings _connectionSettings;

        public CatalogSettings CatalogSettings { get { return _catalogSettings; } }
        public ConnectionSettings ConnectionSettings { get { return _connectionSettings; } }

        public RaySettings()
        {
            _catalogSettings = new CatalogSettings();
            _connectionSettings = new ConnectionSettings();
        }

        public RaySettings(ConnectionSettings connectionSettings, CatalogSettings catalogSettings)
        {
            _connectionSettings = connectionSettings;
            _catalogSettings = catalogSettings;
        }
    }
}
