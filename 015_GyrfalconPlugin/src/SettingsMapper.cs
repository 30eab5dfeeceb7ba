/*
 * Wraps the model's car list, the same instance, in new CatalogSettings.
 */
using GyrfalconPlugin;

internal class CatalogSettingsMapper
{
	public static CatalogSettings ToCatalogSettings(CatalogModel model)
	{
		return new CatalogSettings(model.Cars);
	}
}
