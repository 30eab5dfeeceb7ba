/*
 * Declares an index that takes entries tagged with an object id, a timestamp and a channel, and
 * fills a list of indexes with those same fields through ref arguments.
 */
using System;
using System.Collections.Generic;
using Gardalor;


// ReSharper disable once CheckNamespace
    public interface IQuickIndex
    {
		void PushObject(IndexEntry abstractIndex, Guid objectGuid, DateTime timeStamp,
			Guid channelId);
        bool TryGetIndexes(ref List<int> quickIndexes, ref Guid objectGuid, ref DateTime timeStamp, ref Guid channelId);

    }
