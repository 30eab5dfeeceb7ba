using System;
using System.Windows;

namespace Gardalor.Search
{
    /// <summary>One object a unified search found (091's AutoSearchResult): when and on which channel, and where in the frame (fractions of its size).</summary>
    public interface ISearchResult
    {
        DateTime EventTime { get; }

        DateTime Timestamp { get; }

        Guid ChannelId { get; }

        Rect ObjectRect { get; }
    }
}
