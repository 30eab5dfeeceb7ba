using System.Collections.Generic;

namespace Gardalor
{
    /// <summary>
    /// An explicit selection of items (channels, categories, event types, initiators) for an event search; an
    /// empty selection selects nothing.
    /// </summary>
    [System.Serializable]
    [GardalorSerializable]
    public class SelectedItemsStrict<T>
    {
        public List<T> Items { get; private set; }

        public bool Nothing
        {
            get { return Items.Count == 0; }
        }

        public bool Contains(T item)
        {
            return Items.Contains(item);
        }

        public static SelectedItemsStrict<T> CreateStrictSelective(List<T> items)
        {
            return new SelectedItemsStrict<T> { Items = new List<T>(items) };
        }
    }
}
