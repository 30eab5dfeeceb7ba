/*
 * Menu entry for the receipt journal. HasActivePlugins reports whether any enabled channel has the
 * given processor attached, and ShowWindow opens the journal window for the tool set.
 */
using System;
using System.Linq;
using Gardalor;
using Gardalor.GUI;
using Localization;
using Strings = Localization.Strings;

internal class ReceiptJournalMenuItem : IClientPluginMenuItem
{
    private readonly string header = Strings.Plugins.Integration.PosTerminal.ReceiptJournal.Title;
    /// <summary>
    /// Fixed text, unlike the localized header.
    /// </summary>
    private readonly string actionLabel = "Report";

    public string Header => header;
    public string ActionLabel => actionLabel;

    public bool HasActivePlugins(IPluginClientToolSet pluginToolSet)
    {
        var pluginId = new Guid("87054AD1-6EC0-4CD0-8DBC-FDF8D9D29B8C");
        // A channel counts only if it is both enabled and has this processor id attached.
        var posTerminalChannels = pluginToolSet.ConfigReader.GetChannels()
            .Where(channelDescription => !channelDescription.IsDisabled)
            .Where(channelDescription => channelDescription.AttachedEventProcessors.Contains(pluginId));

        return posTerminalChannels.Any();
    }

    public void ShowWindow(IPluginClientToolSet pluginToolSet)
    {
        ReceiptJournalWindow.ShowReceiptJournal(pluginToolSet);
    }
}
