using System.Windows.Controls;

namespace Gardalor.Search
{
    /// <summary>The settings view of a unified search filter (the root of 091's AutoSearch view).</summary>
    public class SearchFilterBaseUc : UserControl
    {
    }
}
