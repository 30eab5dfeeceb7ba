using System;

/// <summary> The analysis service's factory of components (AnalysisServiceFactory is the one the module registers). </summary>
public interface AnalyseFabric
{
    IAnalysisProvider CreateAnalysisProvider();

    ITrackingPipelineFactory CreateTrackingPipeline();

    IObjectIndexFactory CreateObjectIndexFactory();

    IObjectMatcher CreateSimilarityComparer();

    IDescriptorFactory CreateDescriptorFactory();

    SearchIndexProvider CreateIndexProvider();

    /// <summary> The indexator the interactive search builds its examples' indexes with (088's InteractiveSearchWorker). </summary>
    IIndexator CreateIndexator();

    /// <summary> The walking times between the plans' cameras a client's cross-camera search reckons with (065's CrossCameraSearchBase). </summary>
    ISearchSession CreateSearchSession();
}

/// <summary> Splits a frame into grown regions: a label for each pixel and the size of each region. </summary>
public interface ITrackingPipelineFactory
{
    void ProcessFrame(int width, int height, int stride, int minRegionSize, int threshold, byte[] image, System.Collections.Generic.List<int> labels, System.Collections.Generic.List<int> sizes);
}

/// <summary> The search index shared by the whole program (SearchIndexFacade's): a channel's queue of objects to index, and the searcher. </summary>
public class SearchIndexProvider
{
    public IObjectIndexQueue GetIndexBuilder(Guid channelId)
    {
        return SearchIndexFacade.GetIndexBuilder(channelId);
    }

    public IIndexatingSearcher GetIndexSearcher()
    {
        return SearchIndexFacade.GetIndexSearcher();
    }
}
