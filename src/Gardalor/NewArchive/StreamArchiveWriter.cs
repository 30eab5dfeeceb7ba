/*
 * StreamArchiveWriter supplies ArchiveWriterBase's storage over an IDataStream. The header and
 * chunks are written at the current position, and that position is returned as the new file size.
 * The space check counts only bytes within the stream's existing length. ShrinkFile cuts the
 * stream down to its position rounded up to 512 KiB and stores the new length in the native
 * record. Dispose publishes links through the base and then disposes the stream.
 */
using System;
namespace Gardalor.NewArchive
{
	using Gardalor;

	internal class StreamArchiveWriter : ArchiveWriterBase
	{
		private readonly IDataStream _writerStream;

		public StreamArchiveWriter(FileAccessEvent fileInfo, IDataStream fileStream, IBytesMemoryManager bytesStore, ILinkTable linkTable)
			: base(fileInfo, bytesStore, linkTable)
		{
			if (fileStream == null)
				throw new ArgumentNullException("writerStream");
			_writerStream = fileStream;
		}

		public override void Dispose()
		{
			DisposeResources();
		}

		protected IDataStream WriterStream { get { return _writerStream; } }
		protected override void DisposeResources()
		{
			base.DisposeResources();
			WriterStream.Dispose();
		}

		protected override long WriteSegment(byte[] bytes, int index, int count)
		{
			WriterStream.Write(bytes, index, count);
			return WriterStream.Position;
		}

		protected override long WriteMediaHeaderBytes(byte[] bytes)
		{
			WriterStream.Write(bytes, 0, bytes.Length);
			return WriterStream.Position;
		}

		public override void ShrinkFile(out long shrinkedBytes)
		{
			var prevFileSize = WriterStream.Length;
			// For example, a position of 600000 rounds up to 1048576; with a length of 2097152,
			// shrinkedBytes becomes 1048576.
			var newFileSize = AlignmentHelper.RoundUpToMultiple(_writerStream.Position, 524288L);
			WriterStream.SetLength(newFileSize);
			shrinkedBytes = prevFileSize - newFileSize;

			var record = ArchiveRecord.FromNative(
				Archive().Pointer);
			var fileLinksInfo = record.GetVersion();
			var newFileLinksInfo = new FileIdentity(
				fileLinksInfo.Created,
				fileLinksInfo.Volume,
				newFileSize,
				fileLinksInfo.VolumeId,
				fileLinksInfo.FileId,
				fileLinksInfo.Policy);
			ArchiveRecord.WriteNative(
				Archive().Pointer,
				record.GetHeader(),
				record.Status,
				newFileLinksInfo);
		}

		protected override bool HasSpaceToWriteBytes(int length)
		{
			// For example, with a position of 1000 and a length of 4096, a chunk of 3096 bytes
			// fits and a chunk of 3097 does not.
			return length + WriterStream.Position <= WriterStream.Length;
		}
	}
}
