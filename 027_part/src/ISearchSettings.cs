using System;
using System.Collections.Generic;

/// <summary>
/// What a search on the client reads of its settings: the time format of the found parts' labels and the
/// indexed channels of each server (the servers it asks).
/// </summary>
internal interface ISearchSettings
{
	string TimeFormat();

	Dictionary<Guid, List<Guid>> ChannelsByServer();
}
