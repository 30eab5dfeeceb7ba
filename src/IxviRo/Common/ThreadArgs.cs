using System.Threading;

namespace IxviRo.Common
{
    /// <summary>
    /// What a ThreadWrapper hands its worker: the token that InterruptAndStop cancels.
    /// </summary>
    internal class ThreadArgs
    {
        public ThreadArgs(CancellationToken cancellationToken)
        {
            CancellationToken = cancellationToken;
        }

        public CancellationToken CancellationToken { get; private set; }
    }
}
