/*
 * Worker contract run against one IFrameSource, which FrameStreamWorker implements.
 */
namespace Basic
{
    public interface IStreamWorker
    {
        void Run(IFrameSource source);
    }
}
