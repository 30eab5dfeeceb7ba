/*
 * Returns a channel's archived video fragments that fall between two times.
 */
using System;
using System.Collections.Generic;
using Gardalor.Archiving;

internal interface IVideoFragmentProvider
{
  IEnumerable<VideoFragment> GetVideoFragments(Guid channelId, DateTime from, DateTime to);
}
