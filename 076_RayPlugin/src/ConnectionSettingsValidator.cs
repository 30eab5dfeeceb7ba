/*
 * Checks connection settings by yielding one localized message per broken rule, which covers a
 * port of zero or less and an empty or null user name. The settings are valid only when no message
 * is yielded.
 */
using System.Collections.Generic;
using System.Linq;
using Gardalor;
using Localization;
using Strings = Localization.Strings;
using RayPlugin;

internal class RayConnectionSettingsValidator : IValidator<ConnectionSettings>
{
    public bool IsValid(ConnectionSettings entity)
    {
        return !Rules(entity).Any();
    }

    public IEnumerable<string> Rules(ConnectionSettings entity)
    {
        if (entity.Port <= 0)
            yield return Strings.Plugins.GyrfalconPlugin.Port;

        if (string.IsNullOrEmpty(entity.UserName))
            yield return Strings.Plugins.GyrfalconPlugin.ConnectionName;
    }
}
