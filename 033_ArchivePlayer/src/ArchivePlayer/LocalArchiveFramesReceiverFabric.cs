using Gardalor.Archiving;
using Gardalor.ClientServer;
using Gardalor.Config;
using System;
using Gardalor;

namespace ArchivePlayer
{
	public class LocalArchiveFramesReceiverFabric : IArchiveFramesReceiverFabric, IService
	{
		public IFramesReceiver GetFramesReceiver(ArchiveFramesReceiverParams receiverParams, IFramesDistributor framesDistributor, int maxBufferedVideoFrames, User user = null, ServerUrls forceServerUrls = null)
		{
			// Frames come from the archive currently opened in MainWindow; user and
			// forceServerUrls go unused here.
			return new ArchiveFramesReceiver(receiverParams, framesDistributor, maxBufferedVideoFrames, new ArchiveReaderWrapper(MainWindow.GetArchiveReader()), MainWindow.GetArchiveType());
		}

		public IFragmentsReceiver CreateFragmentsReceiver(Gardalor.AuthInfo authInfo)
		{
			// Local archive playback has no fragments receiver, so every call throws
			// NotSupportedException.
			throw new NotSupportedException();
		}
	}
}
