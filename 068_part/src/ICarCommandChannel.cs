/*
 * Declares a channel that is started with settings, a data gateway and an event queue, stopped,
 * and asked to run commands asynchronously.
 */
using AutoVPRSPlugin;
using CommonTools.DataQueue;
using System.Threading.Tasks;
using PlateRecognition.Commands;

internal interface ICarCommandChannel
{
    void Start(ChannelSettings settings, ICarDataGateway gateway, DataQueue<CmdBarrierEvent> queue);
    void Stop();
    Task<CarCommandResult> ExecuteCommandAsync(CarCommand command);
}
