namespace Gardalor
{
    /// <summary>
    /// The server's code names CommonTools' bounded queue (CommonTools.DataQueue.DataQueue) under the namespace Gardalor.
    /// </summary>
    public class DataQueue<T> : CommonTools.DataQueue.DataQueue<T>
    {
        public DataQueue(int maxItemsSize, bool needFullDecode = false, bool isVisualizatorQueue = false)
            : base(maxItemsSize, needFullDecode, isVisualizatorQueue)
        {
        }

        public DataQueue(int maxItemsSize, string groupName, bool needFullDecode = false, bool isVisualizatorQueue = false)
            : base(maxItemsSize, groupName, needFullDecode, isVisualizatorQueue)
        {
        }
    }
}
