/*
 * Plugin entry point that reports a fixed Id, a localization key as its name and an empty
 * description. On Initialize it registers the BiostarEventProcessor type with the host.
 */
using System;
using System.Runtime.InteropServices;
using Gardalor;

    [Guid("1787241A-1F7E-4714-8D16-B7DE5628D4F0")]
    [PluginGUILocalizedName("Plugins.Integration.Biostar2.PluginName")]
    internal class BiostarPlugin : IPlugin
    {
        public Guid Id { get => idPluginLabeled; }
        public string Name { get => namePluginLabeled; }
        public string Description { get => descriptionPluginLabeled; }

        readonly Guid idPluginLabeled = new Guid("41DC0411-0294-47D3-BE74-66446CE49968");
        /// <summary>
        /// This is the same key as the one in the class's PluginGUILocalizedName attribute.
        /// </summary>
        readonly string namePluginLabeled = "Plugins.Integration.Biostar2.PluginName";
        readonly string descriptionPluginLabeled = string.Empty;

        public void Initialize(IPluginHost host)
        {
            host.RegisterEventProcessor(typeof(BiostarEventProcessor));
        }
    }
