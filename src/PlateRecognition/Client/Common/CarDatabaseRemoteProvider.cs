using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

using Gardalor;

using PlateRecognition.Commands;
using PlateRecognition.Common;

namespace PlateRecognition.Client.Common
{
    /// <inheritdoc cref="ICarDatabaseRemoteProvider"/>
    internal class CarDatabaseRemoteProvider : ICarDatabaseRemoteProvider
    {
        /// <summary>
        /// Канал, для которого делается подключение
        /// </summary>
        private readonly Guid _channelId;
        /// <summary>
        /// Аналитик, для которого подключение
        /// </summary>
        private readonly Guid _analystId;
        private readonly IPluginClientToolSet _pluginToolSet;

        /// <summary>
        /// Подключение к базе через клиент
        /// </summary>
        /// <param name="pluginToolSet">ToolSet для общения с сервером</param>
        /// <param name="analystPluginId">AnalystVitId или AnalystLannoniaId</param>
        /// <param name="channelIdOrEmpty">Идентификатор канала. Если Guid.Empty, то используется первый попавшийся канал подходящий для работы с аналитиком
        /// CarUtils.AnalystVitId. Для AnalystLannoNiaid будет использоваться первый пойманный канал с сервера - это не работает для распознавания</param>
        /// <exception cref="ArgumentException">Некорректный id аналитика</exception>
        public CarDatabaseRemoteProvider(IPluginClientToolSet pluginToolSet, Guid analystPluginId, Guid channelIdOrEmpty)
        {
            // Only the two recognition analysts are accepted; any other id throws before anything
            // is stored, so a constructed provider always has one of these two.
            if (analystPluginId != CarUtils.AnalystLannoNiaId && analystPluginId != CarUtils.AnalystVitId)
            {
                throw new ArgumentException($"id={analystPluginId} не соответствует ни одному плагину автономеров. {{8D448092-E54E-4B6F-903B-FA0BD1AC424E}}",
                    nameof(analystPluginId));
            }

            _pluginToolSet = pluginToolSet;

            // Guid.Empty means "pick a channel": the first channel found with this analyst
            // attached is used. First() throws InvalidOperationException when no channel has that
            // analyst.
            if (channelIdOrEmpty != Guid.Empty)
            {
                _channelId = channelIdOrEmpty;
            }
            else
            {
                var channels = CarUtils.GetPluginChannels(pluginToolSet.ConfigReader.RootSecObjectDescription, analystPluginId);
                _channelId = channels.First();
            }

            // The analyst is re-derived from the channel rather than taken from the argument, so
            // an explicit channel that is not attached to the Vit analyst is treated as
            // LannoNia even if the caller passed the Vit id.
            _analystId = CarUtils.GetPluginIdByChannel(_pluginToolSet.ConfigReader.RootSecObjectDescription, _channelId);
            var plateDatabaseDescriptionProvider = new PlateDatabaseDescriptionProvider(pluginToolSet);
            // The database description is fetched for the resolved channel, so it always matches
            // _channelId.
            PlateDatabaseDescription = plateDatabaseDescriptionProvider.GetDescription(_channelId);
        }

        /// <summary>
        /// Подключение к базе через клиент
        /// </summary>
        /// <param name="pluginToolSet">ToolSet для общения с сервером</param>
        /// <param name="plateDatabaseDescription">Описание базы автомобильных номеров для выбранного канала. 
        /// Через него определяется канал, для которого идет работа и аналитик, для которого выполняется работа</param>
        public CarDatabaseRemoteProvider(PlateDatabaseDescription plateDatabaseDescription, IPluginClientToolSet pluginToolSet)
        {
            PlateDatabaseDescription = plateDatabaseDescription;
            _pluginToolSet = pluginToolSet;
            // Channel and analyst come only from the description here; the analyst is looked up in
            // the current configuration the same way as in the other constructor.
            _channelId = plateDatabaseDescription.ChannelId;
            _analystId = CarUtils.GetPluginIdByChannel(_pluginToolSet.ConfigReader.RootSecObjectDescription, _channelId);
        }

        /// <summary>
        /// Описание базы автомобильных номеров
        /// </summary>
        public PlateDatabaseDescription PlateDatabaseDescription { get; }

        /// <summary>
        /// Запрос данных с сервера
        /// </summary>
        /// <returns>Результат запроса</returns>
        public async Task<List<CarRecord>> GetRecordsAsync()
        {
            var getRecordsComand = new GetRecordsComand();
            var getRecordsComandResult = await ReceiveAsync<GetRecordsComandResult>(getRecordsComand);

            // ToList copies the server's records into a new list, so callers may modify the result
            // without touching the command result object.
            return getRecordsComandResult.Records.ToList();
        }

        /// <summary>
        /// Запрос данных с сервера
        /// </summary>
        /// <returns>Результат запроса</returns>
        public async Task AddRecordAsync(CarRecord carRecord)
        {
            var addRecordCommand = new AddRecordCommand(carRecord);
            // The result is fetched only so ReceiveAsync can throw on failure; a normal return
            // means the server accepted the command.
            var commandResult = await ReceiveAsync<CarCommandResult>(addRecordCommand);
        }

        /// <summary>
        /// Запрос данных с сервера
        /// </summary>
        /// <returns>Результат запроса</returns>
        public async Task RemoveRecordAsync(CarRecord carRecord)
        {
            var removeRecordCommand = new RemoveRecordCommand(carRecord);
            var commandResult = await ReceiveAsync<CarCommandResult>(removeRecordCommand);
        }

        /// <summary>
        /// Запрос данных с сервера
        /// </summary>
        /// <returns>Результат запроса</returns>
        public async Task UpdateRecordAsync(CarRecord carRecord)
        {
            var updateRecordCommand = new UpdateRecordCommand(carRecord);
            var commandResult = await ReceiveAsync<CarCommandResult>(updateRecordCommand);
        }

        /// <summary>
        /// Запрос данных с сервера
        /// </summary>
        /// <returns>Результат запроса</returns>
        public async Task<List<CarGroup>> GetGroupsAsync()
        {
            var getGroupsCommand = new GetGroupsCommand();
            var getGroupsCommandResult = await ReceiveAsync<GetGroupsCommandResult>(getGroupsCommand);

            return getGroupsCommandResult.Groups.ToList();
        }

        /// <summary>
        /// Запрос данных с сервера
        /// </summary>
        /// <returns>Результат запроса</returns>
        public async Task AddGroupAsync(CarGroup carGroup)
        {
            var addGroupCommand = new AddGroupCommand(carGroup);
            var commandResult = await ReceiveAsync<CarCommandResult>(addGroupCommand);
        }

        /// <summary>
        /// Запрос данных с сервера
        /// </summary>
        /// <returns>Результат запроса</returns>
        public async Task RemoveGroupAsync(CarGroup carGroup)
        {
            var removeGroupCommand = new RemoveGroupCommand(carGroup);
            var commandResult = await ReceiveAsync<CarCommandResult>(removeGroupCommand);
        }

        /// <summary>
        /// Запрос данных с сервера
        /// </summary>
        /// <returns>Результат запроса</returns>
        public async Task UpdateGroupAsync(CarGroup carGroup)
        {
            var updateGroupCommand = new UpdateGroupCommand(carGroup);
            var commandResult = await ReceiveAsync<CarCommandResult>(updateGroupCommand);
        }

        /// <summary>
        /// Запрос данных с сервера
        /// </summary>
        /// <typeparam name="T">Тип ответа</typeparam>
        /// <param name="commandObject">Сформированный объект-команда</param>
        /// <exception cref="CarCommandLicenseException"/>
        /// <exception cref="CarCommandProcessingException"/>
        private async Task<T> ReceiveAsync<T>(object commandObject) where T : CarCommandResult
        {
            Dictionary<Guid, object> resMap = null;
            // SendChannelsCommand is a blocking call, so it runs on a LongRunning task (its own
            // thread) instead of a pool thread, and the caller's thread is not held while waiting
            // for the server.
            var t = new Task(() =>
            {
                resMap = _pluginToolSet.SendChannelsCommand(_analystId, new List<Guid>() { _channelId }, commandObject);
            }, TaskCreationOptions.LongRunning);
            t.Start();
            await t;

            // A missing map or a missing entry for our channel is reported as a licence error with
            // the suffix " 1", which tells it apart from the null-entry case below.
            if (resMap == null || !resMap.ContainsKey(_channelId))
            {
                throw new CarCommandLicenseException(commandObject.GetType() + " 1");
            }

            // The cast throws InvalidCastException if the server answers with a result of another
            // type; that exception is not wrapped.
            var commandResult = (T)resMap[_channelId];
            if (commandResult == null)
            {
                throw new CarCommandLicenseException(commandObject.GetType() + " 2");
            }

            // Module load failure is checked before command failure, so a result with both flags
            // set is reported as a licence error.
            if (commandResult.IsModuleLoadingFail)
            {
                throw new CarCommandLicenseException(commandResult.GetType().ToString());
            }

            if (commandResult.IsCommandFail)
            {
                throw new CarCommandProcessingException(commandResult.GetType().ToString());
            }

            return commandResult;
        }
    }
}
