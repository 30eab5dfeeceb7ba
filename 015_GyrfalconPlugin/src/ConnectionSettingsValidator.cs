using System.Collections.Generic;
using System.Linq;
using GyrfalconPlugin;

/// <summary>
/// Checks that a port and a user name are present; host and password are not checked.
/// </summary>
internal class ConnectionSettingsValidator: Gardalor.IValidator<ConnectionSettings>    {
   
    /// <summary>
    /// Determines whether the specified entity is valid.
    /// </summary>
    /// <param name="entity">The entity.</param>
    /// <returns></returns>
    public bool IsValid(ConnectionSettings entity)
    {
        // Valid only when no rule message is produced.
        return !Rules(entity).Any();
    }

    /// <summary>
    /// Gets the rules.
    /// </summary>
    /// <param name="entity">The entity.</param>
    /// <returns></returns>
    public IEnumerable<string> Rules(ConnectionSettings entity)
    {
        // Zero and negatives fail; the upper bound is not checked. Each failing rule yields one
        // localized field name.
        if (entity.Port <= 0) yield return Localization.Strings.Plugins.GyrfalconPlugin.Port;
        if (string.IsNullOrEmpty(entity.UserName)) yield return Localization.Strings.Plugins.GyrfalconPlugin.ConnectionName;
    }

}
