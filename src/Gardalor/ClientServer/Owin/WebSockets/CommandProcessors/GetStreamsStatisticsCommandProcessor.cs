/*
 * Answers a client's request for camera stream statistics over the WebSocket connection. The
 * command's camera ids and the connection's auth info go to the statistics service. If the service
 * returns statistics, those are sent; otherwise each requested camera is reported as waiting.
 * Either result is serialized to JSON, encoded as UTF-8 and sent as a success response tagged with
 * the command's request id and type.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.WebSockets;
using System.Text;
using System.Threading.Tasks;
using Gardalor.TypeExtensions;
using Gardalor.ClientServer.Dto;
using Gardalor.ClientServer.Owin.WebSockets.DTO;
using Gardalor.ClientServer.WebSockets;
using Gardalor.Config;
using Gardalor.Network.WebSockets.Dto;
using Common;
using Newtonsoft.Json;

namespace Gardalor.ClientServer.Owin.WebSockets.CommandProcessors
{
  /// <summary>
  /// Процессор команды <see cref="GetStreamsStatisticsCommand"/> по запросу программного клиента.
  /// </summary>
  [CommandTypeAttribute(CommandType.GetStreamsStatistics)]
  internal class GetStreamsStatisticsCommandProcessor : BaseCommandProcessor<GetStreamsStatisticsCommand>
  {
    private readonly ICameraStatisticsService _multiServerStreamsStatisticsProvider;
    private readonly IChannelsConfigReader _channelsConfigReader;

    public GetStreamsStatisticsCommandProcessor(ConnectionController connectionController, 
      CommandResponseFactory commandResponseFactory, ICameraStatisticsService multiServerStreamsStatisticsProvider,
      IChannelsConfigReader channelsConfigReader)
      : base(connectionController, commandResponseFactory)
    {
      _multiServerStreamsStatisticsProvider = multiServerStreamsStatisticsProvider;
      _channelsConfigReader = channelsConfigReader;
    }

    /// <summary>
    /// Обрабатывает команду <see cref="GetStreamsStatisticsCommand"/> программного клиента
    /// </summary>
    /// <param name="command">Команда, содержащая идентификаторы камер</param>
    /// <returns>Результат выполнения команды <see cref="Task"/></returns>
    protected override async Task ProcessCommandAsync(GetStreamsStatisticsCommand command)
    {
      var camerasIds = command.Parameters.CamerasIds;
      
      // A null id list is passed through unchanged here; only the waiting fallback below expands
      // it to the configured cameras.
      var streamsStatistics = await _multiServerStreamsStatisticsProvider.GetCameraStatisticsAsync(camerasIds, ConnectionController.GetAuthInfo());
      StreamsStatisticsResult callResult;
      // When no statistics come back, the client still gets a result, with each camera marked
      // Waiting instead of receiving an error.
      if (streamsStatistics != null)
      {
        callResult = new StreamsStatisticsResult(streamsStatistics);
      }
      else
      {
        callResult = ConstructWaitingStreamsStatisticsResult(camerasIds);
      }
      var messageStr = JsonHelper.Serialize(callResult);
      var bytes = Encoding.UTF8.GetBytes(messageStr);
      // The response code is Success in both branches, so a client tells the fallback apart only
      // by the Waiting status in the payload.
      var response = new CommandResponse(command.RequestId, command.CommandType, MessageCode.Success, bytes);
      await ConnectionController.SendResponseAsync(response);
    }
    
    /// <summary> 
    /// Конструирует объект результата <see cref="StreamsStatisticsResult"/> выполнения команды <see cref="GetStreamsStatisticsCommand"/>
    /// </summary>
    /// <param name="camerasIds">Список идентификаторов камер</param>
    /// <returns>Объект результата <see cref="StreamsStatisticsResult"/> выполнения команды <see cref="GetStreamsStatisticsCommand"/></returns>
    private StreamsStatisticsResult ConstructWaitingStreamsStatisticsResult(List<Guid> camerasIds)
    {
      // When no ids are requested, the fallback covers every enabled configured channel and leaves
      // out disabled ones. For example, with channel A enabled and channel B disabled, the list
      // holds only A.
      if (camerasIds == null)
      {
        camerasIds = _channelsConfigReader.SecChannels.Where(channel => !channel.IsDisabled).Select(channel => channel.Id).ToList();
      }

      // Each camera gets a DTO with Waiting status and null stream statistics; an empty id list
      // yields an empty result list.
      return new StreamsStatisticsResult(camerasIds.Select(cameraId => new CameraStatisticsDto(cameraId, StreamsStatisticsStatus.Waiting, null)).ToList());
    }
  }
}
