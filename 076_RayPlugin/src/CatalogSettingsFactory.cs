/*
 * Builds CatalogSettings from the model's car list, passing the same list instance.
 */
using RayPlugin;

internal class CatalogSettingsFactory
{
    public static CatalogSettings ToCatalogSettings(RayCatalogModel modelDataContext)
    {
        return new CatalogSettings(modelDataContext.Cars);
    }
}
