using System;
using System.Collections.Generic;
using Gardalor;
using Gardalor.Archiving;

namespace PlateRecognition.Common
{
    public static partial class PlateRecognitionCommon
    {
        /// <summary>
        /// Builds a new list on every access, so changes made by callers are not kept. The order
        /// matters: callers look up settings in this order and send commands to the engine at index
        /// 0.
        /// </summary>
        public static List<Guid> RecognitionEnginesIds => new List<Guid>() { new Guid("B102C212-4E53-3BA0-83A3-E761274BCBA9"), new Guid("5E779E1C-6AC9-4561-A004-1F4B11760B31") };
        public static IPluginAppInfo AppInfo;
        public static IMcLogger Logger;
        public static IMcLogger ReplicationLogger;

        /// <summary>The client's tool set, handed over by the plate menu item's Initialize.</summary>
        public static IPluginClientToolSet HostToolSet;

        /// <summary>The channels with a plate engine attached, as the tool set's configuration lists them.</summary>
        public static List<RawChannelInfo> ChannelsWithPlateRecognition
        {
            get
            {
                var result = new List<RawChannelInfo>();
                if (HostToolSet == null)
                    return result;
                foreach (var channel in HostToolSet.ConfigReader.GetChannels())
                    if (channel.AttachedAnalysts != null && channel.AttachedAnalysts.Exists(RecognitionEnginesIds.Contains))
                        result.Add(new RawChannelInfo(channel.Id, channel.Name, string.Empty));
                return result;
            }
        }
    }
}
