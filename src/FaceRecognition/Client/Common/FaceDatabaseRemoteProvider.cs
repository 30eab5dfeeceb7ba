/*
 * Sends face-database commands (groups, person records, face patterns, portraits, similarity
 * searches) to one face-recognition plugin on one channel and unwraps the typed results. Either
 * constructor fixes the plugin id and channel and holds a database description. Every command
 * method then builds a command object and hands it to ReceiveAsync with the result type it
 * expects. ReceiveAsync runs the blocking plugin call off the caller's thread and turns a missing
 * reply, a module load failure or a command failure into distinct exceptions, so callers get back
 * only successful results.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using FaceRecognition.Commands;
using FaceRecognition.Common;
using Gardalor;
using Localization;
using Strings = Localization.Strings;

namespace FaceRecognition.Client.Common
{
    internal class FaceDatabaseRemoteProvider : IFaceDatabaseRemoteProvider
    {
        private readonly Guid _channelId;
        private readonly Guid _analystId;

        public FaceDatabaseRemoteProvider(
            Guid analystId,
            IPluginClientToolSet pluginToolSet,
            Guid channelIdOrEmpty)
        {
            // Only the three face plugin ids are accepted; any other id throws before the tool set
            // or channel are touched.
            if (analystId != ClientFaceUtils.CompleteAnalystId 
                && analystId != ClientFaceUtils.LightAnalystId 
                && analystId != ClientFaceUtils.VisitorStatisticsId)
                throw new ArgumentException(
                    $"id={analystId} не соответствует ни одному плагину распознавания лиц. {{952E7755-5D15-48F8-B3C8-89D8965E09C1}}",
                    nameof(analystId));

            _analystId = analystId;
            PluginToolSet = pluginToolSet;
            var analystIds = ClientFaceUtils.GetFaceAnalystChannels(pluginToolSet, analystId);

            // An empty channel id means the first channel the helper lists for this plugin is
            // used; a given id is kept as is, even if that plugin does not list it.
            _channelId = channelIdOrEmpty == Guid.Empty
                ? analystIds.FirstOrDefault()
                : channelIdOrEmpty;

            FaceDatabaseDescriptionProvider descriptionProvider = new FaceDatabaseDescriptionProvider(pluginToolSet);
            // The description is looked up after the channel is settled, so it matches the channel
            // that commands go to.
            FaceDatabaseDescription = descriptionProvider.GetDescription(analystId, _channelId);
        }

        public FaceDatabaseRemoteProvider(
            FaceDatabaseDescription faceDatabaseDescription,
            IPluginClientToolSet pluginToolSet)
        {
            // This overload takes the plugin and channel from an existing description and, unlike
            // the other, does not check the plugin id.
            _analystId = faceDatabaseDescription.PluginId;
            PluginToolSet = pluginToolSet;
            _channelId = faceDatabaseDescription.ChannelId;
            FaceDatabaseDescription = faceDatabaseDescription;
        }

        public IPluginClientToolSet PluginToolSet { get; }

        public FaceDatabaseDescription FaceDatabaseDescription { get; }

        #region Commands

        public async Task<List<FaceGroup>> GetGroupsAsync()
        {
            var command = new GetGroupsCommand();
            var res = await ReceiveAsync<GetGroupsCommandResult>(command);
            // The returned groups are copied into a new list.
            return res.Groups.ToList();
        }

        public async Task AddGroupsAsync(List<FaceGroup> groups)
        {
            var command = new AddGroupsCommand(groups);
            // Commands with no payload still wait for the base result type, so that ReceiveAsync's
            // error checks run and failures surface as exceptions.
            await ReceiveAsync<FaceCommandResult>(command);
        }

        public async Task<PersonsCommandResult> AddRecordAsync(FaceRecord record, FacePatterns facePatterns, List<byte[]> indices)
        {
            var command = new AddPersonCommand(record, facePatterns, indices);
            return await ReceiveAsync<PersonsCommandResult>(command);
        }

        public async Task<Dictionary<Guid, FaceRecord>> GetRecordsAsync()
        {
            var command = new GetPersonsCommand();
            var res = await ReceiveAsync<GetPersonsCommandResult>(command);
            return res.Persons;
        }

        public async Task<Dictionary<Guid, FacePatterns>> GetFacePatternsAsync(List<Guid> recordIds)
        {
            var command = new GetFacePatternsCommand(recordIds);
            var res = await ReceiveAsync<GetFacePatternsCommandResult>(command);
            return res.FacePatternsMap;
        }

        public async Task<Dictionary<Guid, ImageCompressed24Bit>> GetPortraitsAsync(List<Guid> recordIds)
        {
            var command = new GetPortraitsCommand(recordIds);
            var res = await ReceiveAsync<GetPortraitsCommandResult>(command);
            return res.Portraits;
        }

        public async Task<Dictionary<Guid, List<bool>>> GetFaceStatusesAsync()
        {
            var command = new GetFaceStatusCommand();
            var res = await ReceiveAsync<GetFaceStatusCommandResult>(command);
            return res.PhotosRecognizable;
        }

        public async Task<bool> NeedUpdateIndices()
        {
            var command = new NeedUpdateIndicesCommand();
            var res = await ReceiveAsync<NeedUpdateIndicesCommandResult>(command);
            return res.NeedUpdateIndices;
        }

        public async Task RemoveGroupsAsync(List<Guid> groupsIds)
        {
            var command = new RemoveGroupsCommand(groupsIds);
            await ReceiveAsync<FaceCommandResult>(command);
        }

        public async Task RemoveRecordsAsync(List<Guid> recordsIds)
        {
            var command = new RemovePersonsCommand(recordsIds);
            await ReceiveAsync<FaceCommandResult>(command);
        }

        public async Task UpdateGroupsAsync(List<FaceGroup> groups)
        {
            var command = new UpdateGroupsCommand(groups);
            await ReceiveAsync<FaceCommandResult>(command);
        }

        public async Task<PersonsCommandResult> UpdateRecordAsync(
            FaceRecord record,
            FacePatterns facePatterns,
            List<byte[]> indices)
        {
            var command = new UpdatePersonCommand(record, facePatterns, indices);
            return await ReceiveAsync<PersonsCommandResult>(command);
        }

        public async Task<FindFaceDataCommandResult> GetFaceDataAsync(FacePattern facePattern)
        {
            var command = new FindFaceDataCommand(facePattern);
            return await ReceiveAsync<FindFaceDataCommandResult>(command);
        }

        public async Task<FindSimilarRecordsCommandResult> FindSimilarRecordsAsync(
            IReadOnlyList<FaceCompressedIndex> indexes, int minSimilarityPercent)
        {
            var command = new FindSimilarRecordsCommand(indexes, minSimilarityPercent);
            return await ReceiveAsync<FindSimilarRecordsCommandResult>(command);
        }

        private async Task<T> ReceiveAsync<T>(object commandObject)
            where T : FaceCommandResult
        {
            Dictionary<Guid, object> resMap = null;
            // SendChannelsCommand blocks until the channel replies, so it runs on a task marked
            // LongRunning, which lets the default scheduler give it its own thread instead of
            // tying up a pool thread; resMap is written inside and read only after the await.
            var task = new Task(
                () =>
                {
                    resMap = PluginToolSet.SendChannelsCommand(
                        _analystId, new List<Guid> { _channelId }, commandObject);
                },
                TaskCreationOptions.LongRunning);
            task.Start();
            await task;

            // A null map or no entry for this channel is treated as no reply from the server.
            if (resMap == null || !resMap.ContainsKey(_channelId))
                throw new FaceCommandConnectionException(Strings.Plugins.ServerConnectionError);

            // The cast throws InvalidCastException if the channel returns a result of a type other
            // than T.
            var res = (T) resMap[_channelId];

            if (res == null)
                throw new FaceCommandConnectionException(Strings.Plugins.ServerConnectionError);

            // A module load failure is checked before the generic failure flag, so it maps to the
            // licence exception even when IsCommandFail is also set.
            if (res.IsModuleLoadingFail)
                throw new FaceCommandLicenseException(Strings.Plugins.NeuroLibShort);

            // Other failures carry the message from the result into the processing exception.
            if (res.IsCommandFail)
                throw new FaceCommandProcessingException(res.ErrorMessage);

            return res;
        }

        #endregion

    }
}
