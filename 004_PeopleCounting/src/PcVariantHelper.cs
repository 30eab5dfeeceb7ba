/*
 * Finds which people-counting variant each channel uses by reading the first alert of a fixed
 * plugin's per-channel settings. It then reduces those per-channel variants to one variant for a
 * combined report. Apart from a null reader, failures while reading are logged rather than thrown,
 * and the map is filled with the default variant for channels not yet read.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Gardalor;
using Gardalor.Analysis.TrackerNS;
using Gardalor.Analysis.TrackerNS.Services;
using Gardalor.GUI.Channels.Selector;
using OfficeOpenXml.Style.XmlAccess;
using PeopleCounting.Client.GUI;
using PeopleCounting.Client.GUI.Report;
using PeopleCounting.Common;
using Task = System.Threading.Tasks.Task;

internal static class PcVariantHelper {
    public static Dictionary<Guid, PeopleCountingVariant> GetPcVariants(
        IPluginsConfigReader pluginsConfigReader, List<Guid> channelIds) {
        if (pluginsConfigReader == null) throw new ArgumentNullException(nameof(pluginsConfigReader));
        var pcVariants = new Dictionary<Guid, PeopleCountingVariant>();
        try {
            var trackerPluginId = new Guid("3FD6A594-8795-44F9-B1E1-8D53112E518C");
            foreach (var channelId in channelIds) {
                var pluginSettings =
                    pluginsConfigReader.GetFullPluginSettingsForChannel(trackerPluginId, channelId);
                var channelSettings =
                    pluginSettings.channelSpecificSettings as ChannelSettings;
                // Only the first alert is read. Channels without ChannelSettings, or whose settings
                // have no alert, default to OutOfBoundsDetection.
                var pcVariant = channelSettings != null && channelSettings.Alerts.Count > 0
                    ? channelSettings.Alerts[0].PCVariant
                    : PeopleCountingVariant.Default;
                // A duplicate channel id makes Add throw. That exception, like any other, is
                // logged, and channels left without an entry get the default variant.
                pcVariants.Add(channelId, pcVariant);
            }
        } catch (Exception ex) {
            ErrorLogger.LogException(ex,
                $@"Ошибка при определении, используется ли метод подсчета посетителей на основе оптического потока");
            // A null channel list makes the loop throw. This guard keeps the handler from throwing
            // again, so the empty map is returned.
            if (channelIds != null)
                foreach (var channelId in channelIds)
                    if (!pcVariants.ContainsKey(channelId)) pcVariants[channelId] = PeopleCountingVariant.Default;
        }

        return pcVariants;
    }

    public static PeopleCountingVariant GetPcVariantForAllChannels(
        Dictionary<Guid, PeopleCountingVariant> pcVariants) {
        // allPixels1 tracks whether every value is OnlyIn, and allPixels2 whether every value is
        // OnlyOut.
        bool allPixels1 = true;
        bool allPixels2 = true;
        foreach (var pair in pcVariants) {
            if (pair.Value != PeopleCountingVariant.OnlyIn) allPixels1 = false;
            if (pair.Value != PeopleCountingVariant.OnlyOut) allPixels2 = false;
        }

        // An empty map leaves both flags true and yields OnlyIn. A mix such as one OnlyIn and one
        // OnlyOut channel clears both flags and yields Default.
        if (allPixels1)
            return PeopleCountingVariant.OnlyIn;
        else if (allPixels2)
            return PeopleCountingVariant.OnlyOut;

        return PeopleCountingVariant.Default;
    }
}
