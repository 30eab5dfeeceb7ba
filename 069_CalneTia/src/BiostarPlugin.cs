/*
 * Plugin entry point with a fixed identity, a localization key as its name and an empty
 * description. Initialize registers BiostarEventProcessorConfigurator with the host under an event
 * processor id. That id equals the one in the configurator's EventProcessorConfigurator attribute,
 * so the two must be changed together.
 */
using System;
using Gardalor;
using Gardalor.Events;
using CalneTia;

[PluginGUILocalizedName("Plugins.Integration.Biostar2.PluginName")]
[System.Runtime.InteropServices.Guid("9013C772-CFFD-4F66-BA35-E1977B61F8A8")]
class BiostarConfiguratorPlugin : IPlugin
{
    /// <summary>
    /// This Id is a separate GUID from the class's Guid attribute.
    /// </summary>
    readonly Guid _id = new Guid("A6C329F3-3961-4A0D-90E6-906111A96349");
    public Guid Id => _id;

    /// <summary>
    /// A localization key, the same one used in PluginGUILocalizedName, not display text.
    /// </summary>
    readonly string _name = "Plugins.Integration.Biostar2.PluginName";
    public string Name => _name;

    readonly string _description = string.Empty;
    public string Description => _description;

    public void Initialize(IPluginHost host)
    {
        var configurationEventProcessorId = Guid.Parse("0538DFDB-F056-48B0-8F73-884E9165CB13");

        host.RegisterEventProcessorConfigurator(configurationEventProcessorId, typeof(BiostarEventProcessorConfigurator));
    }
}
