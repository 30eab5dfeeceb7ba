/*
 * Finds the catalog car whose plate string matches a recognized plate, comparing region and number
 * case-insensitively.
 */
using System;
using RayPlugin;
namespace RayPlugin {

class CarPlateMatcher
{
    private readonly CatalogSettings _settings;

    public CarPlateMatcher(CatalogSettings settings)
    {
        _settings = settings;
    }

    public bool TryFindCar(PlateRecord plate, out Car car)
    {
        // Precondition: Plate must contain '|', with the region before it and the number after it,
        // or the index 1 access below throws.
        var plateParts = plate.Plate.ToLowerInvariant().Split('|');

        foreach (var c in _settings.Cars)
        {
            // Catalog plates hold region and number separated by a space, so "77|a123bc" matches
            // "77 A123BC". Entries without a space are skipped, and the first match in catalog
            // order wins.
            var parts = c.SourcePlateString.ToLowerInvariant().Split(' ');

            if (parts.Length < 2)
                continue;

            var userMatch = String.Equals(parts[1], plateParts[1]);
            var regionMatch = String.Equals(parts[0], plateParts[0]);

            if (userMatch && regionMatch)
            {
                car = c;
                return true;
            }
        }

        car = null;
        return false;
    }
}
}
