/*
 * Supplies the analysis components: each Create method returns a new object, except
 * CreateIndexProvider, which returns SearchIndexFacade.GetInstance(). Two small adapters forward
 * frame processing and trajectory matching to static helpers unchanged.
 */
using System.Collections.Generic;
using Gardalor.Analysis;

/// <summary> Фабрика компонентов сервиса анализа </summary>
public class AnalysisServiceFactory : AnalyseFabric, Gardalor.IService
{
    public AnalysisServiceFactory()
    {
        // Starts initialization on a background thread and returns at once, so components can be
        // created before AnalysisInitializer.IsInitialized becomes true; constructing the factory
        // again does not start a second run.
        AnalysisInitializer.Initialize(true);
    }

    public IAnalysisProvider CreateAnalysisProvider()
    {
        return new CameraTransitModel();
    }

    public ITrackingPipelineFactory CreateTrackingPipeline()
    {
        return new TrackingAdapter();
    }

    public IObjectIndexFactory CreateObjectIndexFactory()
    {
        return new ObjectIndexConverter();
    }

    public IObjectMatcher CreateSimilarityComparer()
    {
        return new SimilarityComparer();
    }

    public IDescriptorFactory CreateDescriptorFactory()
    {
        return new IndexSelector();
    }

    public SearchIndexProvider CreateIndexProvider()
    {
        return SearchIndexFacade.GetInstance();
    }

    /// <summary> As the newer version of this factory (088's McPostgreSqlStorage.cs) makes it. </summary>
    public IIndexator CreateIndexator()
    {
        return new MotionIndexSelector();
    }

    /// <summary> As the newer version of this factory (088's McPostgreSqlStorage.cs) makes it. </summary>
    public ISearchSession CreateSearchSession()
    {
        return new PlanRouteGraph();
    }
}

public class TrackingAdapter : ITrackingPipelineFactory
{
    public TrackingAdapter()
    {
    }

    public void ProcessFrame(int width, int height, int stride, int minRegionSize, int threshold, byte[] image, List<int> labels, List<int> sizes)
    {
        // All arguments, including the image buffer and the two lists, are passed straight through
        // with no checks here.
        DetectionMerger.GrowRegions(width, height, stride, minRegionSize, threshold, image, labels, sizes);
    }
}

public class SimilarityComparer : IObjectMatcher
{
    public SimilarityComparer()
    {
    }

    public bool Match(HistoryFrame current, List<HistoryFrame> candidates, bool strict, out double similarity)
    {
        // Returns the helper's result and its similarity value as they are.
        return TrajectoryMatcher.MatchesTrajectory(current, candidates, strict, out similarity);
    }
}
