/*
 * Fetches the motion mask and blur settings for one channel by sending a size-bearing command to
 * the analyst side and unpacking the reply for that channel. Every failure path ends in null,
 * which callers treat as a reason to try again later.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using Gardalor;
using CommonTools;
using MotionBlur.Common;

internal class MaskRequester
{
    private readonly IPluginClientToolSet _toolSet;
    private readonly Guid _channelId;
    private readonly object _lock;

    public MaskRequester(Guid channelId, IPluginClientToolSet toolSet)
    {
        _channelId = channelId;
        _toolSet = toolSet;
        _lock = new object();
    }

    public MotionBlurGetMaskAndSettingsCommandResult GetMaskAndSettings(Size size)
    {
        // The lock serializes requests, which can come from both the frame path and the
        // visualizer's retry timer thread.
        lock (_lock)
        {
            try
            {
                var command = new MotionBlurGetMaskAndSettingsCommand(size.Width, size.Height);
                // The first argument matches the identifier on the analyst client class, so the
                // command is addressed to that analyst.
                var analystReply = _toolSet.SendChannelsCommand(
                        Guid.Parse("9B4CFCBB-8144-4F27-865D-D5DFAA8C44F9"),
                        new List<Guid> { _channelId },
                        command);

                if (analystReply == null ||
                    !analystReply.ContainsKey(_channelId) ||
                    analystReply[_channelId] == null)
                {
                    return null;
                }

                // A reply entry of any other type also yields null through the as cast.
                return analystReply[_channelId] as MotionBlurGetMaskAndSettingsCommandResult;
            }
            catch (Exception ex)
            {
                ErrorLog.LogException(ex, "MotionBlur: get analyst parameters error");
            }

            return null;
        }
    }
}
