/*
 * Object description whose type index is the NotClassified value.
 */
using System;

namespace Gardalor.Analysis.ObjectIndexing
{
    [Serializable]
    public class NoClassDescription : ObjectDescriptionBase
    {
        public NoClassDescription(ObjectTopology topology, bool isDrawnByUser, bool obtainedByMixtureDistribution, double weight)
            : base(topology, isDrawnByUser, obtainedByMixtureDistribution, weight) { }

        public override int ObjectTypeIndex { get { return NotClassified; } }

        /// <summary>
        /// Passes the same topology, both flags and the weight, then copies the object rectangle
        /// separately, since the constructor does not take it.
        /// </summary>
        public override IMotionObjectDescription Clone()
        {
            var ret = new NoClassDescription(_Topology, _IsDrawnByUser, _ObtainedByMixturedDistribution, ClassifierWeight);
            ret.SetObjectRect(GetObjectRect());
            return ret;
        }
    }
}
