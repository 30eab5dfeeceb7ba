/*
 * Finds the first configured car whose plate matches a recognized plate record.
 */
using GyrfalconPlugin;

class CarMatcher
{
    private readonly CatalogSettings _settings;
    public CarMatcher(CatalogSettings catalogSettings)
    {
        _settings = catalogSettings;
    }

    public bool TryFindCar(PictureRecord plateModel, out Car car)
    {
        // Recognized text splits on '|' and catalog plates split on spaces, and the first two
        // parts of each must match ignoring case: "a123bc|77" matches "A123BC 77 RUS". Fewer than
        // two parts on either side never matches.
        var source = plateModel.NumText.ToLowerInvariant().Split('|');
        foreach (var carCandidate in _settings.Cars)
        {
            var sourceCandidate = carCandidate.SourcePlateString.ToLowerInvariant().Split(' ');
            if (sourceCandidate.Length<2 || source.Length<2)
                continue;
            var equalityCount = sourceCandidate[0].Equals(source[0]);
            equalityCount &= sourceCandidate[1].Equals(source[1]);
            if (equalityCount)
            {
                car = carCandidate;
                return true;
            }
        }
        car = null;
        return false;
    }


}
