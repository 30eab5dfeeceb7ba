/*
 * Reads one MP4-style box header from a BoxStream (a 32-bit size, a 32-bit type, and an optional
 * 64-bit size) and checks that size against the bytes the caller says are left. It then builds a
 * box object chosen by the type code. Container-like boxes receive this parser, so they can parse
 * their own children through the same instance and its stack of parent types. Some sample-entry
 * and track-reference types are built only when PeekParent shows the expected enclosing type. Any
 * type with no match, or whose parent check fails, becomes an EmbeddedStreamBox. After every
 * successful call the stream sits at the box's end, so the caller can loop over sibling boxes.
 */
using System;
using System.Collections.Generic;

/// <summary>
/// The only state is the parent-type stack, so nested parses that share one instance also share
/// that stack.
/// </summary>
public class BoxParser
{
	public BoxParser()
	{
	}

	/// <summary>
	/// Returns 0 when no parent has been pushed, so top-level boxes see 0 as their parent.
	/// </summary>
	public uint PeekParent()
	{
		if (this._parentStack.Count > 0)
		{
			return this._parentStack.Peek();
		}
		return 0u;
	}

	/// <summary>
	/// Stack&lt;T&gt;.Pop throws InvalidOperationException on an empty stack, so each call must
	/// match an earlier PushParent.
	/// </summary>
	public void PopParent()
	{
		this._parentStack.Pop();
	}

	public void PushParent(uint type)
	{
		this._parentStack.Push(type);
	}

	/// <summary>
	/// Treats everything from the current position to the stream's EndOffset as available, and
	/// discards the updated remaining count.
	/// </summary>
	public virtual Mp4Box ParseBox(BoxStream stream)
	{
		long remaining = stream.EndOffset - stream.Position;
		return this.ParseBox(stream, ref remaining);
	}

	/// <summary>
	/// Returns null without reading when fewer than 8 bytes remain. On success it subtracts the box
	/// size from remaining and leaves the stream at the box end. On a bad size it throws
	/// "INVALID_FORMAT".
	/// </summary>
	public virtual Mp4Box ParseBox(BoxStream stream, ref long remaining)
	{
		Mp4Box result = null;
		if (remaining < 8L)
		{
			return null;
		}
		// The start is kept so that the box end, the rewinds on error and the fallback payload
		// position can all be measured from it.
		long start = stream.Position;
		uint size32 = stream.ReadUInt32();
		ulong largeSize = 0UL;
		ulong size = (ulong)size32;
		uint type = stream.ReadUInt32();
		// This is the end for an ordinary 32-bit size; the size-0 and size-1 cases below replace
		// it.
		long end = start + (long)((ulong)size32);
		// Size 0 means the box runs to the stream end. Example: start 1000 and EndOffset 1500 give
		// size 500 and end 1500. If EndOffset is before start, size stays 0 and end equals start.
		if (size == 0UL)
		{
			if (stream.EndOffset >= start)
			{
				size = (ulong)(stream.EndOffset - start);
			}
			end = start + (long)size;
		}
		else if (size == 1UL)
		{
			// A 64-bit size needs 16 header bytes (size, type, large size), so fewer than 16
			// remaining is rejected after rewinding to start.
			if (remaining < 16L)
			{
				stream.SetPosition(start);
				throw new Exception("INVALID_FORMAT");
			}
			largeSize = stream.ReadUInt64();
			// From here on, size holds the real box length. size32 still holds the raw value 1,
			// and the type branches below test it.
			size = largeSize;
			end = start + (long)largeSize;
		}
		// Rejects sizes 1 to 7 that are too small to hold the 8-byte header, and boxes that
		// overrun the caller's budget. Example: with remaining 100, size 120 throws, and size 5
		// throws. Size 0 passes this check. The stream is rewound to start before throwing.
		if (size > 0UL && size < 8UL || size > (ulong)remaining)
		{
			stream.SetPosition(start);
			throw new Exception("INVALID_FORMAT");
		}
		// Most branches below refuse a 64-bit size (size32 == 1) before building the box. Unlike
		// the checks above, they do not rewind, so the stream is left at start + 16. Each
		// constructor here starts reading at start + 8.
		if (type == Mp4BoxTypes.MovieType)
		{
			if (size32 == 1u)
			{
				throw new Exception("INVALID_FORMAT");
			}
			// Boxes given this parser can parse nested boxes with the same parent stack.
			result = new ContainerBox(size32, stream, this);
		}
		else if (type == Mp4BoxTypes.MovieHeaderType)
		{
			if (size32 == 1u)
			{
				throw new Exception("INVALID_FORMAT");
			}
			result = new MovieHeaderBox(size32, stream);
		}
		else if (type == Mp4BoxTypes.MovieFragmentHeaderType)
		{
			if (size32 == 1u)
			{
				throw new Exception("INVALID_FORMAT");
			}
			result = new BaseMediaDecodeTimeBox(size32, stream);
		}
		else if (type == Mp4BoxTypes.TrackType)
		{
			if (size32 == 1u)
			{
				throw new Exception("INVALID_FORMAT");
			}
			result = new TrackBox(size32, stream, this);
		}
		else if (type == Mp4BoxTypes.HandlerType)
		{
			if (size32 == 1u)
			{
				throw new Exception("INVALID_FORMAT");
			}
			result = new HandlerBox(size32, stream);
		}
		else if (type == Mp4BoxTypes.TrackHeaderType)
		{
			if (size32 == 1u)
			{
				throw new Exception("INVALID_FORMAT");
			}
			result = new TrackHeaderBox(size32, stream);
		}
		else if (type == Mp4BoxTypes.TrackFragmentHeaderType)
		{
			if (size32 == 1u)
			{
				throw new Exception("INVALID_FORMAT");
			}
			result = new TimedMetadataBox(size32, stream);
		}
		else if (type == Mp4BoxTypes.TrackRunType)
		{
			if (size32 == 1u)
			{
				throw new Exception("INVALID_FORMAT");
			}
			result = new TrackRunBox(size32, stream);
		}
		else if (type == Mp4BoxTypes.MediaHeaderType)
		{
			if (size32 == 1u)
			{
				throw new Exception("INVALID_FORMAT");
			}
			result = new MediaHeaderBox2(size32, stream);
		}
		else if (type == Mp4BoxTypes.SampleDescriptionType)
		{
			if (size32 == 1u)
			{
				throw new Exception("INVALID_FORMAT");
			}
			result = new ParentedBox(size32, stream, this);
		}
		else if (type == Mp4BoxTypes.SampleToChunkType)
		{
			if (size32 == 1u)
			{
				throw new Exception("INVALID_FORMAT");
			}
			result = new TimeBox(size32, stream);
		}
		else if (type == Mp4BoxTypes.ChunkOffsetType)
		{
			if (size32 == 1u)
			{
				throw new Exception("INVALID_FORMAT");
			}
			result = new FlagBox(size32, stream);
		}
		else if (type == Mp4BoxTypes.ChunkOffset64Type)
		{
			if (size32 == 1u)
			{
				throw new Exception("INVALID_FORMAT");
			}
			result = new ChunkOffset64Box(size32, stream);
		}
		else if (type == Mp4BoxTypes.SampleSizeType)
		{
			if (size32 == 1u)
			{
				throw new Exception("INVALID_FORMAT");
			}
			result = new IndexBox(size32, stream);
		}
		else if (type == Mp4BoxTypes.TimeToSampleType)
		{
			if (size32 == 1u)
			{
				throw new Exception("INVALID_FORMAT");
			}
			result = new MapBox(size32, stream);
		}
		else if (type == Mp4BoxTypes.CompositionOffsetType)
		{
			if (size32 == 1u)
			{
				throw new Exception("INVALID_FORMAT");
			}
			result = new SampleTable(size32, stream);
		}
		else if (type == Mp4BoxTypes.SyncSampleType)
		{
			if (size32 == 1u)
			{
				throw new Exception("INVALID_FORMAT");
			}
			result = new BufferBox(size32, stream);
		}
		else if (type == Mp4BoxTypes.ObjectDescriptorBoxType)
		{
			if (size32 == 1u)
			{
				throw new Exception("INVALID_FORMAT");
			}
			result = new StringBox2(size32, stream);
		}
		else if (type == Mp4BoxTypes.ElementaryStreamType)
		{
			if (size32 == 1u)
			{
				throw new Exception("INVALID_FORMAT");
			}
			result = new EsdsBox(size32, stream);
		}
		else if (type == Mp4BoxTypes.Mp4SystemSampleEntryType)
		{
			if (size32 == 1u)
			{
				throw new Exception("INVALID_FORMAT");
			}
			// This entry type is built only directly under SampleDescriptionType. Otherwise result
			// stays null and the box falls back to EmbeddedStreamBox below. The same rule holds
			// for each parent-checked entry type down to AppleLosslessType.
			if (this.PeekParent() == Mp4BoxTypes.SampleDescriptionType)
			{
				result = new VisualSampleEntry(size32, stream, this);
			}
		}
		else if (type == Mp4BoxTypes.AudioSampleEntryType)
		{
			if (size32 == 1u)
			{
				throw new Exception("INVALID_FORMAT");
			}
			if (this.PeekParent() == Mp4BoxTypes.SampleDescriptionType)
			{
				result = new ExtendedBox(size32, stream, this);
			}
		}
		else if (type == Mp4BoxTypes.VideoSampleEntryType)
		{
			if (size32 == 1u)
			{
				throw new Exception("INVALID_FORMAT");
			}
			if (this.PeekParent() == Mp4BoxTypes.SampleDescriptionType)
			{
				result = new VersionedBox(size32, stream, this);
			}
		}
		else if (type == Mp4BoxTypes.DrmSampleEntryType)
		{
			if (size32 == 1u)
			{
				throw new Exception("INVALID_FORMAT");
			}
			if (this.PeekParent() == Mp4BoxTypes.SampleDescriptionType)
			{
				result = new DrmSampleEntryBox(size32, stream, this);
			}
		}
		else if (type == Mp4BoxTypes.DrmInitType)
		{
			if (size32 == 1u)
			{
				throw new Exception("INVALID_FORMAT");
			}
			if (this.PeekParent() == Mp4BoxTypes.SampleDescriptionType)
			{
				result = new PlainBox(size32, stream, this);
			}
		}
		else if (type == Mp4BoxTypes.Mp4AudioSampleEntryType)
		{
			if (size32 == 1u)
			{
				throw new Exception("INVALID_FORMAT");
			}
			if (this.PeekParent() == Mp4BoxTypes.SampleDescriptionType)
			{
				result = new EncryptedAudioSampleEntry(size32, stream, this);
			}
		}
		else if (type == Mp4BoxTypes.Mp4VideoSampleEntryType)
		{
			if (size32 == 1u)
			{
				throw new Exception("INVALID_FORMAT");
			}
			if (this.PeekParent() == Mp4BoxTypes.SampleDescriptionType)
			{
				result = new EncryptedVisualSampleEntry(size32, stream, this);
			}
		}
		else if (type == Mp4BoxTypes.AvcSampleEntryType)
		{
			if (size32 == 1u)
			{
				throw new Exception("INVALID_FORMAT");
			}
			if (this.PeekParent() == Mp4BoxTypes.SampleDescriptionType)
			{
				result = new ExtendedMessage(size32, stream, this);
			}
		}
		else if (type == Mp4BoxTypes.AppleLosslessType)
		{
			if (size32 == 1u)
			{
				throw new Exception("INVALID_FORMAT");
			}
			if (this.PeekParent() == Mp4BoxTypes.SampleDescriptionType)
			{
				// This constructor is also given the type code, unlike the other entry types.
				result = new ExtendedRecord(size32, Mp4BoxTypes.AppleLosslessType, stream, this);
			}
		}
		else if (type == Mp4BoxTypes.AvcConfigType)
		{
			if (size32 == 1u)
			{
				throw new Exception("INVALID_FORMAT");
			}
			result = new AvcConfigBox(size32, stream);
		}
		else if (type == Mp4BoxTypes.UuidType)
		{
			if (size32 == 1u)
			{
				throw new Exception("INVALID_FORMAT");
			}
			result = new PaddedBox(size32, stream);
		}
		else if (type == Mp4BoxTypes.IdentifierType)
		{
			if (size32 == 1u)
			{
				throw new Exception("INVALID_FORMAT");
			}
			result = new StringBox(size32, stream);
		}
		else if (type == Mp4BoxTypes.EightByteDataLengthType)
		{
			if (size32 == 1u)
			{
				throw new Exception("INVALID_FORMAT");
			}
			result = new DataBox(size32, stream);
		}
		else if (type == Mp4BoxTypes.DataReferenceType)
		{
			if (size32 == 1u)
			{
				throw new Exception("INVALID_FORMAT");
			}
			result = new ContainerBox2(size32, stream, this);
		}
		else if (type == Mp4BoxTypes.DataEntryUrlType)
		{
			if (size32 == 1u)
			{
				throw new Exception("INVALID_FORMAT");
			}
			result = new DataEntryUrlBox(size32, stream);
		}
		else if (type == Mp4BoxTypes.EditListType)
		{
			if (size32 == 1u)
			{
				throw new Exception("INVALID_FORMAT");
			}
			result = new IndexBox2(size32, stream);
		}
		else if (type == Mp4BoxTypes.VideoMediaHeaderType)
		{
			if (size32 == 1u)
			{
				throw new Exception("INVALID_FORMAT");
			}
			result = new ReservedBox2(size32, stream);
		}
		else if (type == Mp4BoxTypes.SoundMediaHeaderType)
		{
			if (size32 == 1u)
			{
				throw new Exception("INVALID_FORMAT");
			}
			result = new SoundMediaHeaderBox(size32, stream);
		}
		else if (type == Mp4BoxTypes.NullMediaHeaderType)
		{
			if (size32 == 1u)
			{
				throw new Exception("INVALID_FORMAT");
			}
			result = new ReservedBox(size32, stream);
		}
		else if (type == Mp4BoxTypes.HintMediaHeaderType)
		{
			if (size32 == 1u)
			{
				throw new Exception("INVALID_FORMAT");
			}
			result = new IndexedBox(size32, stream);
		}
		else if (type != Mp4BoxTypes.OriginalFormatType && type != Mp4BoxTypes.SchemeTypeType)
		{
			// OriginalFormatType and SchemeTypeType skip this whole block, so they always end up
			// as EmbeddedStreamBox.
			if (type == Mp4BoxTypes.FileTypeType)
			{
				if (size32 == 1u)
				{
					throw new Exception("INVALID_FORMAT");
				}
				result = new BundleBox(size32, stream);
			}
			else if (type == Mp4BoxTypes.RtpHintSampleEntryType)
			{
				if (size32 == 1u)
				{
					throw new Exception("INVALID_FORMAT");
				}
				// Under SampleDescriptionType this type gets a parser-aware box. Anywhere else it
				// is still parsed, as a SizedBox that receives no parser.
				if (this.PeekParent() == Mp4BoxTypes.SampleDescriptionType)
				{
					result = new SizedParentedBox(size32, stream, this);
				}
				else
				{
					result = new SizedBox(size32, stream);
				}
			}
			else if (type == Mp4BoxTypes.RtpTimestampType)
			{
				if (size32 == 1u)
				{
					throw new Exception("INVALID_FORMAT");
				}
				result = new UintBox(size32, stream);
			}
			else if (type == Mp4BoxTypes.TimestampOffsetType)
			{
				if (size32 == 1u)
				{
					throw new Exception("INVALID_FORMAT");
				}
				result = new StackedBox(size32, stream);
			}
			else if (type != Mp4BoxTypes.ItunesKeyManagementType && type != Mp4BoxTypes.ItunesSfmType && type != Mp4BoxTypes.ItunesSltType && type != Mp4BoxTypes.ItunesUserType && type != Mp4BoxTypes.OmaDrmHeaderType && type != Mp4BoxTypes.OmaDrmAudioType && type != Mp4BoxTypes.OmaDrmAccessUnitFormatType && type != Mp4BoxTypes.GroupIdType && type != Mp4BoxTypes.IpmpType)
			{
				// These reference types are built only when the top of the parent stack is
				// TrackReferenceType. Otherwise, and for the types excluded just above, result
				// stays null and the fallback applies.
				if (type == Mp4BoxTypes.HintTrackReferenceType || type == Mp4BoxTypes.ContentDescribesType || type == Mp4BoxTypes.ContentDescribesType || type == Mp4BoxTypes.SyncType || type == Mp4BoxTypes.TrackReferenceMpodType || type == Mp4BoxTypes.DependencyType || type == Mp4BoxTypes.IpmpInfoType || type == Mp4BoxTypes.AliasType || type == Mp4BoxTypes.ChapterReferenceType)
				{
					if (this.PeekParent() == Mp4BoxTypes.TrackReferenceType)
					{
						if (size32 == 1u)
						{
							throw new Exception("INVALID_FORMAT");
						}
						// This constructor is also given the type code, so one class covers every
						// reference type listed above.
						result = new BoundedBox(type, size32, stream);
					}
				}
				else if (type == Mp4BoxTypes.TrackReferenceType || type == Mp4BoxTypes.HintInfoType || type == Mp4BoxTypes.SchemeInformationType || type == Mp4BoxTypes.ProtectionSchemeInfoType || type == Mp4BoxTypes.UserDataType || type == Mp4BoxTypes.ItunesMetadataListType || type == Mp4BoxTypes.MediaDataReferenceInfoType || type == Mp4BoxTypes.WaveType)
				{
					if (size32 == 1u)
					{
						throw new Exception("INVALID_FORMAT");
					}
					// largeSize is always 0 here, because size32 == 1 was rejected just before.
					result = new DescriptorContainer(size32, type, largeSize, stream, this);
				}
				else if (type == Mp4BoxTypes.DataInformationType)
				{
					if (size32 == 1u)
					{
						throw new Exception("INVALID_FORMAT");
					}
					result = new FreeBox(size32, stream, this);
				}
				else if (type == Mp4BoxTypes.MovieExtendsHeaderType)
				{
					if (size32 == 1u)
					{
						throw new Exception("INVALID_FORMAT");
					}
					result = new ChunkOffset64Box2(size32, stream);
				}
				else if (type == Mp4BoxTypes.TrackExtendsType)
				{
					if (size32 == 1u)
					{
						throw new Exception("INVALID_FORMAT");
					}
					result = new MediaHeaderBox(size32, stream);
				}
				else if (type == Mp4BoxTypes.MovieExtendsType)
				{
					if (size32 == 1u)
					{
						throw new Exception("INVALID_FORMAT");
					}
					result = new FreeSpaceBox(size32, stream, this);
				}
				else if (type == Mp4BoxTypes.EditType)
				{
					if (size32 == 1u)
					{
						throw new Exception("INVALID_FORMAT");
					}
					result = new PaddingBox(size32, stream, this);
				}
				else if (type == Mp4BoxTypes.MovieFragmentType)
				{
					if (size32 == 1u)
					{
						throw new Exception("INVALID_FORMAT");
					}
					result = new DataReferenceBox(size32, stream, this);
				}
				else if (type == Mp4BoxTypes.TrackFragmentType)
				{
					if (size32 == 1u)
					{
						throw new Exception("INVALID_FORMAT");
					}
					result = new ParentedSequenceBox(size32, stream, this);
				}
				else if (type == Mp4BoxTypes.MovieFragmentRandomAccessType)
				{
					if (size32 == 1u)
					{
						throw new Exception("INVALID_FORMAT");
					}
					result = new TrackReferenceBox(size32, stream, this);
				}
				else if (type == Mp4BoxTypes.MediaType)
				{
					if (size32 == 1u)
					{
						throw new Exception("INVALID_FORMAT");
					}
					result = new UserDataBox(size32, stream, this);
				}
				else if (type == Mp4BoxTypes.OmaDrmType || type == Mp4BoxTypes.OmaDrmKeyManagementType)
				{
					// These two types have no size32 check. A 64-bit size is accepted and
					// largeSize is passed through, with the stream at start + 16 in that case.
					result = new DescriptorContainer(size32, type, largeSize, stream, this);
				}
				else if (type != Mp4BoxTypes.WideType)
				{
					// WideType skips every branch below, so it becomes an EmbeddedStreamBox.
					if (type == Mp4BoxTypes.MediaDataType)
					{
						// Accepts both header forms. With a 64-bit size the stream is at start +
						// 16, and the box also gets largeSize.
						result = new PackedBox(size32, largeSize, stream);
					}
					else if (type == Mp4BoxTypes.FreeSpaceType || type == Mp4BoxTypes.SkipType)
					{
						// This box gets no stream, so nothing of its payload is read. The
						// SetPosition(end) below skips the payload.
						result = new UnsupportedBox(size32, type, largeSize);
					}
					else if (type == Mp4BoxTypes.NameType)
					{
						if (size32 == 1u)
						{
							throw new Exception("INVALID_FORMAT");
						}
						result = new NameBox(size32, stream);
					}
					else if (type == Mp4BoxTypes.TrackFragmentRandomAccessType)
					{
						if (size32 == 1u)
						{
							throw new Exception("INVALID_FORMAT");
						}
						result = new SampleTableBox(size32, stream);
					}
					else if (type == Mp4BoxTypes.MovieFragmentRandomAccessOffsetType)
					{
						if (size32 == 1u)
						{
							throw new Exception("INVALID_FORMAT");
						}
						result = new FragmentSequenceBox(size32, stream);
					}
					else if (type == Mp4BoxTypes.ProgressiveDownloadInfoType)
					{
						if (size32 == 1u)
						{
							throw new Exception("INVALID_FORMAT");
						}
						result = new CompositionOffsetBox(size32, stream);
					}
					else if (type == Mp4BoxTypes.SampleTableType)
					{
						if (size32 == 1u)
						{
							throw new Exception("INVALID_FORMAT");
						}
						result = new ParentedCueBox(size32, stream, this);
					}
					else if (type == Mp4BoxTypes.MediaInformationType)
					{
						if (size32 == 1u)
						{
							throw new Exception("INVALID_FORMAT");
						}
						result = new EditListBox(size32, stream, this);
					}
					else if (type == Mp4BoxTypes.SampleDependencyTypeType)
					{
						if (size32 == 1u)
						{
							throw new Exception("INVALID_FORMAT");
						}
						result = new RatedBox(size32, stream);
					}
					else if (type == Mp4BoxTypes.MetaType)
					{
						if (size32 == 1u)
						{
							throw new Exception("INVALID_FORMAT");
						}
						result = new SampleEntryBox(size32, stream, this);
					}
				}
			}
		}
		// The fallback covers unmatched types and failed parent checks alike. Since a branch
		// constructor may already have read from the stream, the position is reset before this box
		// is built.
		if (result == null)
		{
			uint headerSize = 8u;
			if (size32 == 1u)
			{
				headerSize += 8u;
			}
			// Points the stream at the payload: start + 8, or start + 16 for a 64-bit size.
			// Example: start 40 with size32 = 1 gives 56.
			stream.SetPosition(start + headerSize);
			result = new EmbeddedStreamBox(size32, type, largeSize, stream);
		}
		// Charges the full box length, whatever the constructor consumed. Example: remaining 100
		// and a 24-byte box at 40 leave remaining 76, with the stream moved to 64.
		remaining -= (long)size;
		// Jumping to end keeps siblings aligned even if a constructor read less or more than the
		// box length.
		stream.SetPosition(end);
		return result;
	}

	/// <summary>
	/// Holds box type codes, pushed and popped only through PushParent and PopParent. ParseBox
	/// reads it through PeekParent to decide between parent-dependent types.
	/// </summary>
	private Stack<uint> _parentStack = new Stack<uint>();
}
