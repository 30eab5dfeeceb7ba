/*
 * A recognized plate record, plus a validator that lists a localized message for each missing
 * required value. Validate exposes those messages and the overall result together.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Gardalor;
using Strings = Localization.Strings;
namespace RayPlugin {

class PlateRecord : IValidatable<PlateRecord>
{
    public long Id { get; set; }
    public DateTime Timestamp { get; set; }
    public string Plate { get; set; }

    public bool Validate(IValidator<PlateRecord> validator, out IEnumerable<string> rules)
    {
        // Rules is lazily evaluated, and IsValid runs it again, so the checks run once here and
        // again for each enumeration of the returned messages.
        rules = validator.Rules(this);
        return validator.IsValid(this);
    }
}

class RayPlateValidator : IValidator<PlateRecord>
{
    public bool IsValid(PlateRecord entity)
    {
        return !Rules(entity).Any();
    }

    public IEnumerable<string> Rules(PlateRecord entity)
    {
        // An Id of 0 and a null or empty Plate each add a message, so both can appear together.
        if (entity.Id == default(long))
            yield return Localization.Strings.Plugins.RayPlugin.AutoPlate;
        if (String.IsNullOrEmpty(entity.Plate))
            yield return Strings.Plugins.GyrfalconPlugin.AutoPlate;
    }
}
}
