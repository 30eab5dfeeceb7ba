/*
 * Turns motion objects that carry a car description into car index records. CreateDescription
 * casts the object's description to a car description, which gives null for any other type, and
 * CreateIndex fills the flagged, complete and score fields from the car's user-drawn flag, mixture
 * flag and classifier weight. The constructor and OnClusterizationChanged both install a new
 * MotionClusterer.
 */
using System.Windows;
using Gardalor.Analysis;
using Gardalor.Analysis.Clustering;

#pragma warning disable 1635

// Индексация объектов класса 'Машина'.
internal class CarIndexer : MotionIndexerBase
{
    public CarIndexer()
    {
        ClusterSize             = 3;
        Clusterer       = new MotionClusterer();
    }

    // Выбирает метод кластеризации.
    public void OnClusterizationChanged(ClusterizationMethod _method)
    {
        Clusterer   = new MotionClusterer();
    }

    protected override ObjectIndex CreateIndex(IMotionObjectDescription _descr)
    {
        var car = _descr as Gardalor.Analysis.ObjectIndexing.CarDescription;

        // A description of another type yields no index rather than an exception.
        if (car == null)
            return null;
        return new Gardalor.Analysis.ObjectIndexing.CarIndex()
        {
            IsFlagged   = car.IsDrawnByUser(),
            IsComplete   = car.IsObtainedByMixtureDistribution(),
            Score  = car.ClassifierWeight
        };
    }

    protected override Gardalor.Analysis.ObjectIndexing.MotionObjectDescription CreateDescription(
        Gardalor.Analysis.MotionObject _mo)
    {
        return  _mo.ObjectDescription as Gardalor.Analysis.ObjectIndexing.CarDescription;
    }
}
