using System;

namespace Gardalor.Search
{
    /// <summary>
    /// What every archive search asks for: the time range searched and how many objects to return at most.
    /// </summary>
    [Serializable]
    [GardalorSerializable]
    public class SearchParams
    {
        public DateTime fromTime;

        public DateTime toTime;

        public int objectsNum;
    }
}
