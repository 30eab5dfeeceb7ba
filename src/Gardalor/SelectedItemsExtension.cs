using System.Collections.Generic;
using System.Linq;

namespace Gardalor
{
    /// <summary>
    /// A list of items (channels, zones) as an event search's strict selection.
    /// </summary>
    public static class SelectedItemsExtension
    {
        /// <summary>
        /// The items as a strict selection of just them; a null list stays null (the search is then not narrowed
        /// here, as SpecialEventsRequestProcessor passes a client's missing channel selection on).
        /// </summary>
        public static SelectedItemsStrict<T> ToSelectedItemsStrict<T>(this IEnumerable<T> items)
        {
            return items == null ? null : SelectedItemsStrict<T>.CreateStrictSelective(items.ToList());
        }
    }
}
