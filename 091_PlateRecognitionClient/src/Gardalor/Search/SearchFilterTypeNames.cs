// The unified search's filter kinds are 013's CommonTools.Indexing.SearchFilterType; 091's search files name it from Gardalor.Search.
global using SearchFilterType = CommonTools.Indexing.SearchFilterType;
