/*
 * Object description whose type index is MotionObjectClass.Human.
 */
using System;

namespace Gardalor.Analysis.ObjectIndexing
{
    [Serializable]
    public class HumanDescription : ObjectDescriptionBase
    {
        public HumanDescription(ObjectTopology topology, bool isDrawnByUser, bool obtainedByMixtureDistribution, double weight)
            : base(topology, isDrawnByUser, obtainedByMixtureDistribution, weight) { }

        public override int ObjectTypeIndex { get { return (int)MotionObjectClass.Human; } }

        
        /// <summary>
        /// Passes the same topology reference, both flags and the weight to a new instance, then
        /// copies the object rectangle, which the constructor does not take.
        /// </summary>
        public override IMotionObjectDescription Clone()
        {
            var ret = new HumanDescription(_Topology, _IsDrawnByUser, _ObtainedByMixturedDistribution, ClassifierWeight);
            ret.SetObjectRect(GetObjectRect());
            return ret;
        }
        
    }
}
