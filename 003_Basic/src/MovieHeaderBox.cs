/*
 * Holds the fields of a movie header box, reading them from a stream in one fixed order and
 * writing them back in the same order. Version 0 stores the creation time, modification time and
 * duration as 32-bit values, and any other version stores them as 64-bit values. Rate, volume, the
 * two reserved blocks, the nine matrix entries, the pre-defined bytes and the next track id keep
 * fixed widths. A second constructor builds the box from values rather than from a stream and
 * fills in an identity matrix.
 */
using System;

public class MovieHeaderBox : FullBox {
	// type: uint — name: matrix
	public uint[] Matrix;

	// type: byte[] — name: pre_defined
	public byte[] PreDefined;

	// type: byte[] — name: reserved
	public byte[] ReservedShort;

	// type: byte[] — name: reserved
	public byte[] ReservedLong;

	// type: ulonguint — name: creation_time
	private ulong _creationTime;
	public ulong CreationTime { get { return _creationTime; } private set { _creationTime = value; } }

	// type: ulonguint — name: duration
	private ulong _duration;
	public ulong Duration { get { return _duration; } set { _duration = value; } }

	// type: ulonguint — name: modification_time
	private ulong _modificationTime;
	public ulong ModificationTime { get { return _modificationTime; } private set { _modificationTime = value; } }

	// type: uint — name: next_track_id
	private uint _nextTrackId;
	public uint NextTrackId { get { return _nextTrackId; } set { _nextTrackId = value; } }

	// type: uint — name: rate
	private uint _rate;
	public uint Rate { get { return _rate; } private set { _rate = value; } }

	// type: uint — name: timescale
	private uint _timescale;
	public uint Timescale { get { return _timescale; } private set { _timescale = value; } }

	// type: ushort — name: volume
	private ushort _volume;
	public ushort Volume { get { return _volume; } private set { _volume = value; } }

	public MovieHeaderBox(uint size, BoxStream stream) : base(size, Mp4BoxTypes.MovieHeaderType, 0, stream) {
		ReservedShort = new byte[2];
		ReservedLong = new byte[8];
		Matrix = new uint[9];
		PreDefined = new byte[24];
		// Any nonzero version takes the 64-bit branch here and in the two similar checks below.
		if (Version == 0) {
			CreationTime = stream.ReadUInt32();
		} else { 
			CreationTime = stream.ReadUInt64();
		}
		if (Version == 0) {
			ModificationTime = stream.ReadUInt32();
		} else { 
			ModificationTime = stream.ReadUInt64();
		}
		Timescale = stream.ReadUInt32();
		if (Version == 0) {
			Duration = stream.ReadUInt32();
		} else { 
			Duration = stream.ReadUInt64();
		}
		Rate = stream.ReadUInt32();
		Volume = stream.ReadUInt16();
		// The reserved and pre-defined arrays are stored as read, so writing them back reproduces
		// the original bytes.
		stream.ReadBytes(ReservedShort, ReservedShort.Length);
		stream.ReadBytes(ReservedLong, ReservedLong.Length);
		for (int i = 0; i < 9; i++) {
			Matrix[i] = stream.ReadUInt32();
		}
		stream.ReadBytes(PreDefined, PreDefined.Length);
		NextTrackId = stream.ReadUInt32();
	}
	/// <summary>
	/// A size of 120 matches the 64-bit layout: 12 bytes before the fields, 28 for the times,
	/// timescale and duration, and 80 for the rest.
	/// </summary>
	public MovieHeaderBox(DateTime creationTime, DateTime modificationTime, uint timescale, ulong duration, uint rate, ushort volume) : base(120, Mp4BoxTypes.MovieHeaderType, 0, 1, 0) {
		ReservedShort = new byte[2];
		ReservedLong = new byte[8];
		Matrix = new uint[9];
		PreDefined = new byte[24];
		CreationTime = ByteConverter.ToMp4Timestamp(creationTime);
		ModificationTime = ByteConverter.ToMp4Timestamp(modificationTime);
		Timescale = timescale;
		Duration = duration;
		Rate = rate;
		Volume = volume;
		NextTrackId = uint.MaxValue;
		// Entries 0 and 4 are 65536 (1 << 16) and entry 8 is 1073741824 (1 << 30); all other
		// entries are zero, forming the identity matrix.
		Matrix[0] = 65536;
		Matrix[1] = 0;
		Matrix[2] = 0;
		Matrix[3] = 0;
		Matrix[4] = 65536;
		Matrix[5] = 0;
		Matrix[6] = 0;
		Matrix[7] = 0;
		Matrix[8] = 1073741824;
	}
	/// <summary>
	/// For version 0 the casts keep only the low 32 bits, so a duration of 0x100000005 is written
	/// as 5.
	/// </summary>
	public override void WriteContent(BoxStream stream) {
		if (Version == 0) {
			stream.WriteUInt32((uint) CreationTime);
		} else { 
			stream.WriteUInt64(CreationTime);
		}
		if (Version == 0) {
			stream.WriteUInt32((uint) ModificationTime);
		} else { 
			stream.WriteUInt64(ModificationTime);
		}
		stream.WriteUInt32(Timescale);
		if (Version == 0) {
			stream.WriteUInt32((uint) Duration);
		} else { 
			stream.WriteUInt64(Duration);
		}
		stream.WriteUInt32(Rate);
		stream.WriteUInt16(Volume);
		stream.WriteBytes(ReservedShort, ReservedShort.Length);
		stream.WriteBytes(ReservedLong, ReservedLong.Length);
		for (int i = 0; i < 9; i++) {
			stream.WriteUInt32(Matrix[i]);
		}
		stream.WriteBytes(PreDefined, PreDefined.Length);
		stream.WriteUInt32(NextTrackId);
	}
}
