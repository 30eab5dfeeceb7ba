/*
 * Searches the archive for face-detection events of one face within a time window, across all
 * channels that have faces. Each event becomes a result with its channel, its time and, for the
 * last event only, a base64 photo. The configuration is read once per call and the same snapshot
 * is given to the finder, which runs as a long-running task. Events without face attachments are
 * skipped, and events whose processing throws are logged and dropped, so there can be fewer
 * results than archive events.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Gardalor;
using Gardalor.Analysis.FaceRecognition;
using Gardalor.Archiving;
using Gardalor.RealTimeFrameProviding;
using Gardalor.Util.TaskUtility;
using MessengerBotIntegration.SmartAssistant.Types;

internal class PersonSearchService
{
    private readonly SpecialEventsFinder _specialEventsFinder;
    private readonly IMultiServerConfigProvider _multiServerConfigProvider;
    private readonly FaceImageService _facePhotoProvider;

    public PersonSearchService(
        IMultiServerConfigProvider multiServerConfigProvider,
        IArchiveServerInfoSource archiveConnection,
        IFaceImagePreparingService frameProvider)
    {
        _specialEventsFinder = new SpecialEventsFinder(archiveConnection);
        _multiServerConfigProvider = multiServerConfigProvider;
        _facePhotoProvider = new FaceImageService(frameProvider);
    }

    public async Task<List<PersonSearchResult>> FindPersonsAsync(
        Guid face,
        DateTime begin,
        DateTime end,
        int count,
        bool sortByAscending,
        AuthInfo authInfo)
    {
        var config = _multiServerConfigProvider.GetFullConfig();
        // The channel list comes from the same configuration snapshot that is later passed to
        // FindSpecialEvents, so both always agree.
        var channels = SelectedItemsStrict<Guid>.CreateStrictSelective(
            new List<Guid>(MessengerConfigConverter.GetAllChannelsWithFaces(config)));
        var eventType = new Guid("427F1CC3-2C2F-4F50-8865-56AE99C3610D");
        var selectedCategories = SelectedItems<EventCategories>.CreateAll();
        // The end is clamped to the current UTC time. For example, an end one hour in the future
        // becomes UtcNow, while an end in the past is only converted with ToUniversalTime.
        var end2 = end > DateTime.UtcNow ? DateTime.UtcNow : end.ToUniversalTime();

        var faceIdFilter = new RawQueryOptions();
        // Restricts the matched records to those whose compared value equals the requested face
        // id.
        faceIdFilter.AddComparison(0, ArchiveDbDataComparisonTypes.Equal, face);

        var spParams = new SpecialEventsSearchParams(
            channels,
            eventType,
            selectedCategories,
            begin,
            end2,
            !sortByAscending,
            0,
            count,
            null,
            faceIdFilter,
            true,
            null);

        var specialEventsResult = await TaskLauncher.RunLongRunningTaskAsync(
                    () => _specialEventsFinder.FindSpecialEvents(config, spParams));

        // The finder is called with the inverse of sortByAscending, and the array is reversed in
        // place here when ascending order was requested.
        if (sortByAscending)
        {
            Array.Reverse(specialEventsResult.Events);
        }

        var result = new List<PersonSearchResult>();

        for (var i = 0; i < specialEventsResult.Events.Length; i++)
        {
            var archiveEvent = specialEventsResult.Events[i];
            try
            {
                var attachment = archiveEvent.RawEvent.GetAttachments() as FaceDetectedNotifyEventAttachments;
                if (attachment == null)
                {
                    continue;
                }
                var channelId = archiveEvent.ChannelId;
                var eventTime = archiveEvent.RawEvent.EventTime;
                var eventFrame = string.Empty;
                // Only the final event, taken after any reversal, fetches a photo. With three
                // events, only index 2 calls FaceImageService; the others keep an empty frame, as
                // does a null byte array.
                if (i == specialEventsResult.Events.Length - 1)
                {
                    var byteArr = await _facePhotoProvider.GetFacePhotoAsync(authInfo, attachment, channelId, archiveEvent.RawEvent.EventTime);
                    if (byteArr != null)
                    {
                        eventFrame = Convert.ToBase64String(byteArr);
                    }
                }
                var personSearchResult = new PersonSearchResult(channelId, eventTime, eventFrame);
                result.Add(personSearchResult);
            }
            catch (Exception ex)
            {
                var eventType2 = archiveEvent.RawEvent.GetType().Name;
                SmartAssistantLoggers.ServiceLogger.LogException(ex, $"Битые данные из архива поступили в Журнал событий: {eventType2}");
            }
        }
        return result;
    }
}
