using System;
using Gardalor.Analysis.TrackerNS;
using Gardalor.Config;

/// <summary>
/// Maps each channel to its counting direction and reduces that map to a single variant shared by
/// all channels.
/// </summary>
internal static class PcVariantUtils
{

    /// <summary>
    /// Определяет, какие каналы в настройках используют метод подсчета по оптическому потоку
    /// </summary>
    /// <param name="channelIds">идентификаторы каналов для проверки</param> 
    /// <returns> Хэш таблица вида {id канала, флаг использования метода}</returns>
    public static System.Collections.Generic.Dictionary<Guid, PeopleCountingVariant> GetPcVariants(System.Collections.Generic.List<Guid> channelIds)
    {
        System.Collections.Generic.Dictionary<Guid, PeopleCountingVariant> pcVariants = new System.Collections.Generic.Dictionary<Guid, PeopleCountingVariant>();

        try
        {
            ChannelsConfig channelsConfig = AppHost.Config.ChannelsConfig;
            // Key of the analyst settings entry that holds the people counting settings for a
            // channel.
            Guid id = new Guid("3FD6A594-8795-44F9-B1E1-8D53112E518C");

            foreach (Guid channelId in channelIds)
            {
                SecChannel secChan = channelsConfig.GetChannel(channelId);
                byte[] settingsBytes;
                object settings = null;
                // A channel without this entry, or with a null entry, counts as None rather than
                // failing.
                if (secChan.AnalystsSettings.TryGetValue(id, out settingsBytes))
                {
                    if (settingsBytes != null)
                        settings = SettingsDecoder.Deserialize(settingsBytes);
                }

                ChannelSettings channelSettings = settings as ChannelSettings;
                // Only the first alert's variant is read, so the first alert decides the direction
                // for the whole channel.
                PeopleCountingVariant pcVariant = channelSettings != null ? channelSettings.Alerts[0].PCVariant : PeopleCountingVariant.None;
                pcVariants.Add(channelId, pcVariant);
            }
        }
        catch (Exception exc)
        {
            // An exception here stops the loop, so channels without an entry are recorded as None
            // and the combined variant is not decided by the channels read before the failure.
            ErrorLogger.Log(exc, "Ошибка при определении, используется ли метод подсчета посетителей на основе оптического потока");
            if (channelIds != null)
                foreach (Guid channelId in channelIds)
                    if (!pcVariants.ContainsKey(channelId))
                        pcVariants[channelId] = PeopleCountingVariant.None;
        }

        return pcVariants;
    }

    /// <summary>
    /// Определяет, во всех ли каналах используется определенный метод подсчета (вошедших/вышедших)
    /// </summary>
    /// <param name="pcVariants">Хэш таблица вида {id канала, флаг использования метода}</param>
    public static PeopleCountingVariant GetPcVariantForAllChannels(System.Collections.Generic.Dictionary<Guid, PeopleCountingVariant> pcVariants)
    {
        // Both flags start true, so an empty map returns Enter.
        bool pcVariantAllEnter = true;
        bool pcVariantAllOut = true;
        foreach (var pcVar in pcVariants)
        {
            if (pcVar.Value != PeopleCountingVariant.Enter)
                pcVariantAllEnter = false;
            if (pcVar.Value != PeopleCountingVariant.Out)
                pcVariantAllOut = false;
        }

        // Enter is checked first; a mixed set, or any channel with None, gives None.
        if (pcVariantAllEnter) return PeopleCountingVariant.Enter;
        else if (pcVariantAllOut) return PeopleCountingVariant.Out;
        else return PeopleCountingVariant.None;
    }
}
