/*
 * Immutable snapshot of the receipt filter settings: the date range and whether it applies, the
 * sort direction, a secondary-filter switch, the keywords and the channel ids. All values are
 * fixed in the constructor and exposed through read-only properties.
 */
using System;
using System.Collections.Generic;
using Gardalor;

internal class ReceiptsFilterOptions
{
    private readonly bool _isEventsOrderDescending;

    private readonly bool _isDateFilterEnabled;

    private readonly bool _isSecondaryFilterEnabled;

    private readonly DateTime _startDate;

    private readonly DateTime _endDate;

    private readonly string[] _keywords;

    private readonly IEnumerable<Guid> _channelIds;

    public ReceiptsFilterOptions(
        bool isDateFilterEnabled,
        DateTime dateCameLocal,
        DateTime dateWentLocal,
        bool isEventsOrderDescending,
        bool isSecondaryFilterEnabled,
        string[] filterKeywords,
        IEnumerable<Guid> checkedChannelsGuids)
    {
        _isDateFilterEnabled = isDateFilterEnabled;
        _isEventsOrderDescending = isEventsOrderDescending;
        _isSecondaryFilterEnabled = isSecondaryFilterEnabled;
        // dateCameLocal becomes StartDate and dateWentLocal becomes EndDate, stored as given with
        // no order check or time conversion.
        _startDate = dateCameLocal;
        _endDate = dateWentLocal;
        // The keyword array and the channel sequence are kept by reference, so later changes the
        // caller makes to them show through Keywords and ChannelIds.
        _keywords = filterKeywords;
        _channelIds = checkedChannelsGuids;
    }

    public bool IsEventsOrderDescending => _isEventsOrderDescending;
    public bool IsDateFilterEnabled => _isDateFilterEnabled;

    public bool IsSecondaryFilterEnabled => _isSecondaryFilterEnabled;

    public DateTime StartDate => _startDate;

    public DateTime EndDate => _endDate;

    public string[] Keywords => _keywords;

    public IEnumerable<Guid> ChannelIds => _channelIds;
}
