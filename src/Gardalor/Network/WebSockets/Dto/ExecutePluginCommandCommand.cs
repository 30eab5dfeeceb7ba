/*
 * Client command that carries a PluginCommand under the JSON key "pluginCommand".
 * ExecutePluginCommandCommandProcessor handles it.
 */
using System;
using Gardalor.Analysis;
using Gardalor.ClientServer.WebSockets;
using Gardalor.RealTimeFrameProviding;
using Newtonsoft.Json;

namespace Gardalor.Network.WebSockets.Dto
{
    [Serializable]
    [GardalorSerializable]
    internal class ExecutePluginCommandCommand : BaseClientCommand
    {
        [JsonProperty("pluginCommand")]
        public PluginCommand PluginCommand { get; set; }
    }
}
