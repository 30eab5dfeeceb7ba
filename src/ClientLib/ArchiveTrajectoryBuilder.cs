/*
 * Extends the cross-camera tracking client so that every archive frame-part search it creates,
 * when that part is a CrossCameraSearchBase, passes its LinksCollected events to a new EventRelay
 * built from the client's AuthInfo.
 */
using System.Windows;
using Gardalor.Archiving;
using MacroscopSDK;

namespace ClientLib
{
    public class ArchiveTrajectoryBuilder : CrossCameraTrackingClient
    {
        public ArchiveTrajectoryBuilder(AnalyseSystemFactory factory, FrameDecodingService decodingService, Gardalor.AuthInfo authInfo)
            : base(factory, decodingService, authInfo)
        {
        }

        public override ArchivedPart CreateFramePartSearch(Gardalor.Archiving.FramePartLink link, FrameContext context, ArchiveFramesReceiverFabric receiverFabric)
        {
            ArchivedPart part = base.CreateFramePartSearch(link, context, receiverFabric);
            EventRelay relay = new EventRelay(this.AuthInfo);
            // A null part, or a part of any other type, gets no subscription and is returned
            // unchanged.
            if (part as CrossCameraSearchBase != null)
            {
                (part as CrossCameraSearchBase).LinksCollected += new LinksCollectedHandler(relay.OnLinksCollected);
            }
            return part;
        }
    }
}
