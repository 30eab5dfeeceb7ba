/*
 * A picture record is valid only when Rules yields no message; the single rule flags null or empty
 * plate text with a localized message.
 */
using System.Collections.Generic;
using System.Linq;
using Gardalor;

class PlateValidator : IValidator<PictureRecord>
{
    public bool IsValid(PictureRecord entity)
    {
        return !Rules(entity).Any();
    }

    public IEnumerable<string> Rules(PictureRecord entity)
    {
        if (string.IsNullOrEmpty(entity.NumText))
            yield return Localization.Strings.Plugins.GyrfalconPlugin.AutoPlate;
    }
}
