using System;
using System.Collections.Generic;

namespace Gardalor.Search
{
    /// <summary>
    /// The search a plug-in runs for the unified search (091's AutoSearchLogic): started over channels with the
    /// search form's parameters, a further page at a time, stopped; its results and end told through the handlers.
    /// </summary>
    public interface ISearchLogic
    {
        StopSearchHandler StopSearchHandler { get; set; }

        Action<ISearchResult> SearchResultFound { get; set; }

        SearchParams SearchParams { get; }

        void BeginDownload(List<Guid> channels, SearchParams searchParamsDefault);

        void BeginDownload(int pageNumber);

        void ClearLogic();

        void StopSearch();

        IEnumerable<SearchFilterType> GetFilterTypes();

        SearchFilterSdkBase GetSearchFilter(SearchFilterType filterType);
    }
}
