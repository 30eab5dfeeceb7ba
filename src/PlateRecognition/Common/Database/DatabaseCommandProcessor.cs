/*
 * Sends a database command to one randomly chosen channel with plate recognition, through every
 * recognition engine, and returns the single non-null reply. After a successful car or group
 * change, every other such channel is told to reload its car or group cache. The command goes out
 * through PlateRecognitionCommon.HostToolSet, but the reloads use this class's own static
 * HostToolSet, so reloads are skipped while that field is null.
 */
using System;
using Gardalor;
using Gardalor.Archiving;
using AutoVPRSPlugin.Core.Commands;
using AutoVPRSPlugin.Core.Commands.Database;

namespace PlateRecognition.Common.Database
{
    public class DatabaseCommandProcessor
    {
        /// <summary>
        /// Used only for the cache reload broadcasts below; the command itself is sent through
        /// PlateRecognitionCommon.HostToolSet.
        /// </summary>
        public static IPluginToolSet HostToolSet;
        public static Random RandomChannelNum = new Random();

        public static DatabaseCommandResult Process(DatabaseCommand cmd)
        {
            var channels = PlateRecognitionCommon.ChannelsWithPlateRecognition;

            // With no channel to send to, the caller gets null instead of a result.
            if (channels.Count == 0)
                return null;

            // Random.Next excludes its upper bound, so any index from 0 to Count - 1 can be
            // picked.
            var channelNum = channels.Count > 0 ? RandomChannelNum.Next(channels.Count) : 0;
            var channelIds = new System.Collections.Generic.List<Guid> { channels[channelNum].Id };
            var answers = new System.Collections.Generic.Dictionary<Guid, object>();

            // Each engine's reply is a dictionary of answers; null answers are dropped, and only
            // the non-null ones are collected.
            foreach (var engineId in PlateRecognitionCommon.RecognitionEnginesIds)
                foreach (var err in (System.Collections.Generic.Dictionary<Guid, object>)PlateRecognitionCommon.HostToolSet.SendChannelsCommand(engineId, channelIds, cmd))
                    if (err.Value != null)
                        answers.Add(err.Key, err.Value);

            // Exactly one non-null answer is accepted; none, or two engines both answering, gives
            // null.
            if (answers.Count != 1)
                return null;

            // An answer of any other type also gives null through the as cast.
            var result = System.Linq.Enumerable.ElementAt(answers.Values, 0) as DatabaseCommandResult;


            var isClearCache = cmd is AddCarsCmd || cmd is UpdateCarsCmd || cmd is RemoveCarsCmd;
            var isClearGroupsCache = cmd is AddGroupsCmd || cmd is RemoveGroupsCmd || cmd is UpdateGroupsCmd;
            if ((isClearCache || isClearGroupsCache) && result != null && result.IsOk)
            {
                // The list is reused to hold every channel except the one that ran the command;
                // with three channels and channelNum 1, it gets channels 0 and 2.
                channelIds.Clear();
                var count = channels.Count;
                for (var i = 0; i < count; i++)
                {
                    if (i != channelNum)
                        channelIds.Add(channels[i].Id);
                }

                // With a single channel there is nobody left to notify.
                if (channelIds.Count != 0)
                {
                    if (isClearCache && HostToolSet != null)
                    {
                        foreach (var engineId in PlateRecognitionCommon.RecognitionEnginesIds)
                            HostToolSet.SendChannelsCommand(engineId, channelIds, new ReloadCarsCacheCmd(cmd.Id));
                    }

                    if (isClearGroupsCache && HostToolSet != null)
                    {
                        foreach (var engineId in PlateRecognitionCommon.RecognitionEnginesIds) 
                            HostToolSet.SendChannelsCommand(engineId, channelIds, new ReloadGroupsCacheCmd(cmd.Id));
                    }
                }
            }

            return result;
        }
    }
}
