/*
 * Builds Orion connection settings views for the sync host and hands each new view the JSON
 * converter it was given.
 */
using Gardalor;
using Gardalor.ExternalSystemSync;

internal class OrionConnectionSettingsControlFactory : IExternalSystemSettingsControlFactory
{
    private readonly IJsonConverter _jsonConverter;

    public OrionConnectionSettingsControlFactory(IJsonConverter jsonConverter)
    {
        _jsonConverter = jsonConverter;
    }

    public IExternalSystemSettingsControl CreateControl()
    {
        // Each call returns a new, separate view.
        return new OrionConnectionSettingsView(_jsonConverter);
    }
}
