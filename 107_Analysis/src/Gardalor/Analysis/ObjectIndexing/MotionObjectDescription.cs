using System;

namespace Gardalor.Analysis.ObjectIndexing
{
    /// <summary>
    /// The kinds of object a description names by ObjectTypeIndex (a car is 1, a head 2).
    /// </summary>
    public enum MotionObjectClass
    {
        Human = 0
    }

    /// <summary>
    /// What was recognised in a motion object: where it lies (its topology), whether the user drew it,
    /// whether the mixture-distribution classifier found it, the classifier's weight, the object's
    /// rectangle and the index built for it. The kinds of description say which class they are.
    /// </summary>
    [Serializable]
    public abstract class MotionObjectDescription : IMotionObjectDescription
    {
        public const int NotClassified = -1;

        protected readonly ObjectTopology _Topology;
        protected readonly bool _IsDrawnByUser;
        protected readonly bool _ObtainedByMixturedDistribution;
        private readonly double _classifierWeight;
        private System.Windows.Rect _objectRect = System.Windows.Rect.Empty;
        private AbstractIndex _index;

        protected MotionObjectDescription(ObjectTopology topology, bool isDrawnByUser, bool obtainedByMixtureDistribution, double weight)
        {
            _Topology = topology;
            _IsDrawnByUser = isDrawnByUser;
            _ObtainedByMixturedDistribution = obtainedByMixtureDistribution;
            _classifierWeight = weight;
        }

        public abstract int ObjectTypeIndex { get; }

        public abstract IMotionObjectDescription Clone();

        public double ClassifierWeight { get { return _classifierWeight; } }

        public ObjectTopology GetTopology()
        {
            return _Topology;
        }

        public bool IsDrawnByUser()
        {
            return _IsDrawnByUser;
        }

        public bool IsObtainedByMixtureDistribution()
        {
            return _ObtainedByMixturedDistribution;
        }

        public System.Windows.Rect GetObjectRect()
        {
            return _objectRect;
        }

        public void SetObjectRect(System.Windows.Rect rect)
        {
            _objectRect = rect;
        }

        /// <summary>
        /// The object's rectangle, as SetObjectRect gave it.
        /// </summary>
        public System.Windows.Rect Response { get { return _objectRect; } }

        public AbstractIndex GetIndex()
        {
            return _index;
        }

        public void SetIndex(AbstractIndex index)
        {
            _index = index;
        }
    }
}

namespace Gardalor.Analysis
{
    /// <summary>
    /// The same description under the name the car and head descriptions derive from.
    /// </summary>
    [Serializable]
    public abstract class ObjectDescriptionBase : ObjectIndexing.MotionObjectDescription
    {
        protected ObjectDescriptionBase(ObjectTopology topology, bool isDrawnByUser, bool obtainedByMixtureDistribution, double weight)
            : base(topology, isDrawnByUser, obtainedByMixtureDistribution, weight)
        {
        }
    }
}
