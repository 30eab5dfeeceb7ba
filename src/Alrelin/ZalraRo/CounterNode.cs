/*
 * Serializable value pairing a channel Guid with long In and Out counts.
 */
using System;
using Gardalor;

namespace Alrelin.ZalraRo
{
    [Serializable]
    public struct CounterNode
    {
        public Guid Channel;

        public long In;

        public long Out;

    }
}
