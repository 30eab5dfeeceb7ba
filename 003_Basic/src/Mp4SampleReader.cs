/*
 * Builds a per-track sample table from an already parsed box tree and then streams the video
 * samples as start-code-delimited H.264 frames. Initialize walks each track's boxes once and
 * records, for every sample, its size, file offset, timestamp and key-frame flag. A track whose
 * TrackHeaderBox volume is zero is stored as video and any other as audio, so a later track of the
 * same kind replaces an earlier one. ReadFrame, SkipContent, GetTimestamps and LastTimestamp all
 * use the video list and advance or move the shared _frameIndex, so Initialize must run before
 * them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using Basic.Parsing.ContentLevel;


public class Mp4SampleReader: IDisposable, ArchiveReadSession
{
	readonly Stream _stream;
	public List<Mp4Box> RootBoxes { get {return _boxReader.Boxes; } }
	List<FrameInfo> _audioFrames;
	AvcConfigBox _avcConfig;
	int _frameIndex;
	List<FrameInfo> _videoFrames;

	readonly BoxReader _boxReader;

	bool _initialized;
	/// <summary>
	/// ReadFrame reuses this buffer and _currentFrame on every call, so each returned frame is the
	/// same TimedChunk instance.
	/// </summary>
	readonly ByteStreamBuffer _frameBuffer = new ByteStreamBuffer( 10 );
	readonly TimedChunk _currentFrame = new TimedChunk();

	class FrameInfo
	{
		public long SampleSize;
		public long FileOffset;
		public TimeSpan Timestamp;
		public bool IsKeyFrame;
	}

	internal Mp4SampleReader( Stream stream )
	{
		_stream = stream;

		var boxStream = new BoxStream( _stream );
		_boxReader = new BoxReader( boxStream );
	}

	/// <summary>
	/// Runs only once, because of the _initialized guard. A track is skipped if it lacks a
	/// UserDataBox, EditListBox or ParentedCueBox.
	/// </summary>
	internal void Initialize()
	{
		if( _initialized )
			return;
		_initialized = true;

		foreach( var track in _boxReader.FileHeader.RootBox.GetChildBoxes() )
		{
			var tkhd = ( TrackHeaderBox )track.Children.SingleOrDefault( box=>box is TrackHeaderBox );
			var mdia = ( UserDataBox )track.Children.SingleOrDefault( box=>box is UserDataBox );
			if( mdia == null )
				continue;
			var mdhd = ( MediaHeaderBox2 )mdia.Children.SingleOrDefault( box=>box is MediaHeaderBox2 );
			var minf = ( EditListBox )mdia.Children.SingleOrDefault( box=>box is EditListBox );
			if( minf == null )
				continue;
			var stbl = ( ParentedCueBox )minf.Children.SingleOrDefault( box=>box is ParentedCueBox );
			if( stbl == null )
				continue;
			var stsd = ( ParentedBox )stbl.Children.SingleOrDefault( box=>box is ParentedBox );
			var avc1 = ( ExtendedMessage )stsd.Entries.SingleOrDefault( box=>box is ExtendedMessage );
			if( avc1 != null )
				_avcConfig = ( AvcConfigBox )avc1.Children.SingleOrDefault( box=>box is AvcConfigBox );

			var stts = ( MapBox )stbl.Children.SingleOrDefault( box=>box is MapBox );
			var stsc = ( TimeBox )stbl.Children.SingleOrDefault( box=>box is TimeBox );
			// byte range in file: at chunk i, how many bytes there in chunk corresponding to sample, 
			// how that in file, boolean for key frame.
			var stsz = ( IndexBox )stbl.Children.SingleOrDefault( box=>box is IndexBox );
			var stco = ( FlagBox )stbl.Children.SingleOrDefault( box=>box is FlagBox );
			var stss = ( BufferBox )stbl.Children.SingleOrDefault( box=>box is BufferBox );
			var samplesByteRanges = stsz.Entries.Count;
			var chunks = stco.Entries.Count;

			// Each sample's timestamp is the sum of the deltas before it divided by the timescale.
			// For example, with timescale 90000 and delta 3000, sample 0 is at 0 s and sample 1 is
			// at 0.0333 s.
			var dur = new List<TimeSpan>( samplesByteRanges );
			{
				long t = 0;
				foreach( var entryCount in stts.Entries )
				for( int index = 0; index < entryCount.SampleCount; ++index  )
				{
					dur.Add( TimeSpan.FromSeconds( t / (double)mdhd.Timescale ) );
					t += entryCount.SampleDelta;
				}
			}
			int sampleIndex = 0;

			var frames = new List<FrameInfo>( samplesByteRanges );
			{
				for( int chunkIndex = 0; chunkIndex < chunks; ++chunkIndex )
				{
					// Takes the entry with the largest FirstChunk that is still no greater than
					// the 1-based chunk number. With entries starting at chunks 1 and 5, indexes
					// 0–3 use the first entry and index 4 onward uses the second.
					var entry = stsc.Entries.OrderByDescending( e=>e.FirstChunk ).First( e=>chunkIndex + 1 >= e.FirstChunk );
					long currentChunkByteOffset = stco.Entries[chunkIndex];
					if( stsz.Entries.Count != 0 )
					{
						for( int i = 0; i < entry.SamplesPerChunk; ++i )
						{
							var sampleByteRange = stsz.Entries[sampleIndex];
							var d = dur[sampleIndex];
							// Passes the 1-based sample number, which is what the sync-sample
							// lookup is indexed by.
							var keyframe = IsKeyFrame( stss, sampleIndex + 1, this._stream, currentChunkByteOffset );
							var frameInfo = new FrameInfo {
								SampleSize = sampleByteRange,
								FileOffset = currentChunkByteOffset,
								Timestamp = d,
								IsKeyFrame = keyframe
						};
							frames.Add( frameInfo );
							if( sampleIndex == stsz.Entries.Count )
								break;
							// Samples within a chunk lie back to back, so the next sample starts
							// right after this one's bytes.
							currentChunkByteOffset += stsz.Entries[sampleIndex];
							++sampleIndex;
						}
					}
				}

				if( tkhd.Volume == 0 )
					_videoFrames = frames;
				else
					_audioFrames = frames;
			}
		}
	}
	public double LastTimestamp => _videoFrames.Last().Timestamp.TotalSeconds;
	public TimeSpan[] GetTimestamps() => _videoFrames.Select( x=>x.Timestamp ).ToArray();
	public ReadFrameStatus ReadFrame( out TimedChunk frame )
	{
		frame = null;
		// After a successful read, Duration holds the sample's timestamp rather than a length.
		_currentFrame.Duration = TimeSpan.MinValue;
		if( _frameIndex == _videoFrames.Count )
			return ReadFrameStatus.EndOfFile;
		var r = _videoFrames[ _frameIndex  ];
		_currentFrame.Duration = r.Timestamp;
		// Key frames are preceded by a start code and the first SPS, then a start code and the
		// first PPS, so a decoder has the parameter sets before the slice data.
		if( r.IsKeyFrame )
		{
			var vos = _avcConfig.SequenceParameterSets[0];
			var vjs = _avcConfig.PictureParameterSets[0];
			_frameBuffer.Append( H264FrameBuilder.StartCode, 0, H264FrameBuilder.StartCode.Length );
			_frameBuffer.Append( vos, 0, vos.Length );
			_frameBuffer.Append( H264FrameBuilder.StartCode, 0, H264FrameBuilder.StartCode.Length );
			_frameBuffer.Append( vjs, 0, vjs.Length );
		}
		_stream.Seek( r.FileOffset, SeekOrigin.Begin );
		var nalReader = new NalLengthReader();
		var rBytes = r.SampleSize;
		var buffer = new byte[1024];
		// Each NAL unit is stored behind a 4-byte length and is rewritten as a start code followed
		// by its payload. For example, a 20-byte sample holding one unit of length 16 passes the
		// check (16 ≤ 20−4) and leaves 0 bytes.
		while( rBytes > 4 )
		{
			StreamExtensions.ReadFully( _stream, buffer, 0, 4 );
			var u32 = nalReader.GetInt32FromBytes( buffer, 0 );
			if( u32 < 0 || u32 > rBytes - 4 )
				throw new InvalidDataException( "NAL unit length exceeds the sample size." );
			_frameBuffer.Append( H264FrameBuilder.StartCode, 0, H264FrameBuilder.StartCode.Length );
			// The buffer grows only when a unit is larger than any seen so far.
			if( buffer.Length < u32 )
				buffer = new byte[u32];
			StreamExtensions.ReadFully( _stream, buffer, 0, u32 );
			_frameBuffer.Append( buffer, 0, u32 );
			rBytes -= 4 + u32;
		}

		_currentFrame.Chunk = _frameBuffer.GetChunk();

		_frameIndex += 1;
		frame = _currentFrame;
		return ReadFrameStatus.Success;
	}
	/// <summary>
	/// A zero target leaves the position unchanged. Any other target moves to the last key frame at
	/// or before it, and Last throws if there is none.
	/// </summary>
	public void SkipContent( TimeSpan time )
	{
		var pos = new { Target = time };
		if( pos.Target == TimeSpan.Zero )
			return;
		var keyframes = _videoFrames.Where( x=>x.IsKeyFrame );
		_frameIndex = _videoFrames.IndexOf( keyframes.Last( x=>pos.Target >= x.Timestamp ) );
	}
	public void Dispose() => _stream.Close();

	/// <summary>
	/// Uses the sync-sample box when one exists. Otherwise it treats NAL type 5, an IDR slice in
	/// H.264, as a key frame.
	/// </summary>
	static bool IsKeyFrame( BufferBox syncSamples, int sampleIndex, Stream stream, long offset )
	{
		if( syncSamples != null )
		return syncSamples.IsSyncSample( ( uint )sampleIndex );
		else
		return GetNalUnitType( stream, offset ) == 5;
	}

	static int GetNalUnitType( Stream stream, long offset )
	{
		var pos = stream.Position;
		stream.Seek( offset + 4, SeekOrigin.Begin );
		// Reads the first byte after the 4-byte length and keeps its low five bits, the
		// nal_unit_type. The stream position is restored afterwards.
		var r = stream.ReadByte() & 0b00011111;
		stream.Position = pos;
		return r;
	}
}
