/*
 * Serializable pair of connection and catalog settings that ShowSettings stores in the plugin
 * settings and ApplySettings reads back.
 */
using System;
using System.Runtime.Serialization;

namespace GyrfalconPlugin
{
	[Serializable]
	internal class GyrfalconSettings
	{
		[OptionalField]
		private readonly CatalogSettings _catalogSettings;

		[OptionalField]
		private readonly ConnectionSettings _connectionSettings;

		public CatalogSettings CatalogSettings => _catalogSettings;

		public ConnectionSettings ConnectionSettings => _connectionSettings;

		/// <summary>
		/// The default pair is the default connection and an empty catalog; deserialized data
		/// missing a field leaves it null.
		/// </summary>
		public GyrfalconSettings()
		{
			_catalogSettings = new CatalogSettings();
			_connectionSettings = new ConnectionSettings();
		}

		public GyrfalconSettings(ConnectionSettings connectionSettings, CatalogSettings catalogSettings)
		{
			_connectionSettings = connectionSettings;
			_catalogSettings = catalogSettings;
		}
	}
}
