/*
 * Pairs an element with its index and the time it last changed; all three stay settable after
 * construction.
 */
using System;

namespace Gardalor.Analysis.SearchStructures.SASH
{
    public class CacheIndexElement<T>
    {
        public DateTime TimeLastChange { get; set; }

        public T Element { get; set; }
        public int Index { get; set; }

        public CacheIndexElement(DateTime timeLastChange, T element, int index)
        {
            TimeLastChange = timeLastChange;
            Element = element;
            Index = index;
        }
    }
}
