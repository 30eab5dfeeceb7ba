/*
 * Provides archive frame receivers that read from MainWindow's local archive reader rather than a
 * server; fragment receivers are unsupported.
 */
using Gardalor.Archiving;
using Gardalor.ClientServer;
using Gardalor.Config;
using System;
using Gardalor;
using IArchiveFramesReceiverFabric = ArchiveFramesReceiverFabric;

namespace ArchivePlayer
{
	public class LocalArchiveFramesReceiverFabric : IArchiveFramesReceiverFabric, IService
	{
		public ArchiveFramesReceiverBase GetFramesReceiver(ArchiveFramesReceiverParams receiverParams, Gardalor.Archiving.FrameCallback framesDistributor, int maxBufferedVideoFrames, User user = null, string forceServerUrls = null)
		{
			// The user and forceServerUrls arguments are ignored; each call wraps MainWindow's
			// current reader in a new ReaderSource.
			return new ArchiveReadFramesReceiver(receiverParams, framesDistributor, maxBufferedVideoFrames, new ReaderSource(MainWindow.GetArchiveReader()), MainWindow.GetArchiveType());
		}

		public IFragmentsReceiver CreateFragmentsReceiver(Gardalor.AuthInfo authInfo)
		{
			throw new NotSupportedException();
		}
	}
}
