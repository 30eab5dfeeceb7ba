/*
 * Describes a motion object classified as a car, with type index 1. Clone builds a new description
 * from this one's topology, user-drawn flag, mixture flag and classifier weight, then passes
 * GetIndex()'s result to the copy's SetIndex.
 */
using System;


#pragma warning disable 1635
#pragma warning disable 1634

namespace Gardalor.Analysis.ObjectIndexing
{
    [Serializable]
    public class CarDescription : ObjectDescriptionBase
    {
        public CarDescription(
            ObjectTopology topology, 
            bool isDrawnByUser, bool obtainedByMixtureDistribution, double weight) : base(topology, isDrawnByUser, obtainedByMixtureDistribution, weight)
        {
        }

        public override int ObjectTypeIndex
        {
            get { return 1; }
        }

        public override IMotionObjectDescription Clone()
        {
            var result = new CarDescription(GetTopology(),
                IsDrawnByUser(), IsObtainedByMixtureDistribution(), ClassifierWeight);

            result.SetIndex(GetIndex());
            return result;
        }
    }
}
