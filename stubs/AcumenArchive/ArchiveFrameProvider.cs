// Stand-in for the Acumen AiP-Y camera's archive driver: 006 CameraDevicePlugin2.cs puts `ArchiveFrameProvider` on the
// type's archive slot, and no file gives that camera's archive protocol (the build's own `ArchiveFrameProvider` is the
// client's shelf picture source of 028). This archive stream opens nothing: the camera's archive stays unreachable, and
// the type's live, motion and input streams run.
using System.Threading;
using Gardalor.RealTimeFrameProviding;

namespace MideDor.DevCon.Acumen
{
    public class ArchiveFrameProvider : CameraStreamBase
    {
        public ArchiveFrameProvider(ConnectionParameters conParams, ArchiveSubStreamParameters archiveSubParams)
            : base(conParams, archiveSubParams)
        {
        }

        protected override bool OpenStream(CancellationToken token)
        {
            return false;
        }

        protected override void ClearSources()
        {
        }

        protected override void PlaybackLoop(CancellationToken token)
        {
        }
    }
}
