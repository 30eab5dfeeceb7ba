using System;
using System.Collections.Generic;
using Gardalor.Archiving;
using Gardalor.RealTimeFrameProviding;

namespace Gardalor.NewArchive
{
	/// <summary>
	/// The other half of <see cref="ArchiveReaderBase2"/> (Implementation.cs), written from its interfaces (issue 25): the
	/// link reads of <see cref="ArchiveReaderBase"/> and the fragment list of <see cref="IArchiveReader"/>, answered by each
	/// archive reader over its own channel archives.
	/// </summary>
	internal abstract partial class ArchiveReaderBase2
	{
		public abstract int LoadFramesWithDepends(FrameLink link, int offset, int objectsNum, bool forward, RawFrameWrapper[] prevFrames,
			FrameLink[] prevLinks, bool isLoadOnlyI, out int pos, out RawFrameWrapper[] frames, out FrameLink[] links);

		public abstract int LoadFrames(FrameLink link, int offset, int objectsNum, bool forward, bool isCanSkip, double speed, bool isOnlyI,
			out RawFrameWrapper[] frames, out FrameLink[] links);

		public abstract FrameLink RequestPREVRefFrame(Guid channelId, DateTime time, bool? forward, FrameTypes frameType);

		public abstract FrameLink GetAroundRef(FrameLink link, FrameTypes frameType, bool forward, bool strictFrameType);

		public abstract List<FrameLink> LoadFrameLinks(Guid channelId, DateTime time, bool forward, int count, FrameTypes frameType);

		public abstract List<Gardalor.IpDevices.Storage.Archive.ArchiveFragment> GetArchiveFragments(DateTime startTimeUtc, DateTime endTimeUtc);
	}
}
