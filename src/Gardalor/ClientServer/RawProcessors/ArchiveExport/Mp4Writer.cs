using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace Gardalor.ClientServer.RawProcessors.ArchiveExport
{
	/// <summary>
	/// Writes one video track of archive frames as an MP4 file (ftyp, mdat, moov) without re-encoding: H.264 frames
	/// (Annex B, as the archive keeps them) become avc1 samples with their SPS/PPS in the avcC box; other frames are
	/// written whole as JPEG samples. Sample durations come from the frames' times (useTimestamps) or the frame rate.
	/// </summary>
	internal static class Mp4Writer
	{
		private const uint Timescale = 90000;

		public sealed class Sample
		{
			public Sample(DateTime time, bool isH264, bool isKey, byte[] data)
			{
				Time = time;
				IsH264 = isH264;
				IsKey = isKey;
				Data = data;
			}

			public DateTime Time { get; }
			public bool IsH264 { get; }
			public bool IsKey { get; }
			public byte[] Data { get; }
		}

		public static void Write(Stream file, List<Sample> frames, bool useTimestamps, double frameRate)
		{
			bool h264 = frames[0].IsH264;
			byte[] sps = null, pps = null;
			var samples = new List<byte[]>();
			var sync = new List<uint>();
			foreach (Sample frame in frames)
			{
				if (!h264)
				{
					samples.Add(frame.Data);
					continue;
				}
				var sample = new MemoryStream();
				bool key = frame.IsKey;
				foreach (byte[] nal in SplitNals(frame.Data))
				{
					int type = nal[0] & 0x1F;
					if (type == 7) sps = sps ?? nal;
					else if (type == 8) pps = pps ?? nal;
					if (type == 7 || type == 8 || type == 9)
						continue;
					key |= type == 5;
					sample.Write(U32((uint)nal.Length), 0, 4);
					sample.Write(nal, 0, nal.Length);
				}
				samples.Add(sample.ToArray());
				if (key)
					sync.Add((uint)samples.Count);
			}

			uint defaultDuration = (uint)(Timescale / (frameRate > 0 ? frameRate : 30));
			var durations = new uint[frames.Count];
			for (int i = 0; i < frames.Count; i++)
				durations[i] = useTimestamps && i + 1 < frames.Count
					? (uint)Math.Max(1, (frames[i + 1].Time - frames[i].Time).TotalSeconds * Timescale)
					: defaultDuration;
			uint duration = (uint)durations.Sum(d => (long)d);

			byte[] ftyp = Box("ftyp", Ascii("isom"), U32(0x200), Ascii("isomiso2avc1mp41"));
			long mdatSize = 8 + samples.Sum(s => (long)s.Length);
			byte[] identity = Cat(U32(0x10000), U32(0), U32(0), U32(0), U32(0x10000), U32(0), U32(0), U32(0), U32(0x40000000));

			byte[] entry = h264
				? VisualEntry("avc1", Box("avcC", new byte[] { 1, sps?[1] ?? 0x42, sps?[2] ?? 0, sps?[3] ?? 0x1E, 0xFF, 0xE1 },
					U16(sps?.Length ?? 0), sps ?? new byte[0], new byte[] { 1 }, U16(pps?.Length ?? 0), pps ?? new byte[0]))
				: VisualEntry("jpeg");
			var stts = new List<byte[]>();
			uint runs = 0;
			for (int i = 0; i < durations.Length; runs++)
			{
				int j = i;
				while (j < durations.Length && durations[j] == durations[i]) j++;
				stts.Add(Cat(U32((uint)(j - i)), U32(durations[i])));
				i = j;
			}
			var stbl = new List<byte[]>
			{
				Full("stsd", 0, U32(1), entry),
				Full("stts", 0, U32(runs), Cat(stts.ToArray())),
				Full("stsc", 0, U32(1), U32(1), U32((uint)samples.Count), U32(1)),
				Full("stsz", 0, U32(0), U32((uint)samples.Count), Cat(samples.Select(s => U32((uint)s.Length)).ToArray())),
				Full("stco", 0, U32(1), U32((uint)ftyp.Length + 8)),
			};
			if (h264)
				stbl.Add(Full("stss", 0, U32((uint)sync.Count), Cat(sync.Select(U32).ToArray())));

			byte[] moov = Box("moov",
				Full("mvhd", 0, U32(0), U32(0), U32(Timescale), U32(duration), U32(0x10000), U16(0x100), new byte[10], identity, new byte[24], U32(2)),
				Box("trak",
					Full("tkhd", 7, U32(0), U32(0), U32(1), U32(0), U32(duration), new byte[8], U16(0), U16(0), U16(0), U16(0), identity, U32(0), U32(0)),
					Box("mdia",
						Full("mdhd", 0, U32(0), U32(0), U32(Timescale), U32(duration), U16(0x55C4), U16(0)),
						Full("hdlr", 0, U32(0), Ascii("vide"), new byte[12], Ascii("VideoHandler\0")),
						Box("minf",
							Full("vmhd", 1, new byte[8]),
							Box("dinf", Full("dref", 0, U32(1), Full("url ", 1))),
							Box("stbl", stbl.ToArray())))));

			file.Write(ftyp, 0, ftyp.Length);
			file.Write(U32((uint)mdatSize), 0, 4);
			file.Write(Ascii("mdat"), 0, 4);
			foreach (byte[] sample in samples)
				file.Write(sample, 0, sample.Length);
			file.Write(moov, 0, moov.Length);
		}

		/// <summary>The NAL units of an Annex B frame (split at 00 00 01 start codes); a frame without one is one unit.</summary>
		private static IEnumerable<byte[]> SplitNals(byte[] data)
		{
			var starts = new List<int>();
			for (int i = 0; i + 2 < data.Length; i++)
				if (data[i] == 0 && data[i + 1] == 0 && data[i + 2] == 1)
				{
					starts.Add(i + 3);
					i += 2;
				}
			if (starts.Count == 0)
			{
				yield return data;
				yield break;
			}
			for (int k = 0; k < starts.Count; k++)
			{
				int end = k + 1 < starts.Count ? starts[k + 1] - 3 : data.Length;
				while (end > starts[k] && data[end - 1] == 0)
					end--;
				if (end > starts[k])
					yield return data.Skip(starts[k]).Take(end - starts[k]).ToArray();
			}
		}

		private static byte[] VisualEntry(string type, params byte[][] children)
		{
			return Box(type, new byte[6], U16(1), new byte[16], U16(0), U16(0), U32(0x480000), U32(0x480000), U32(0), U16(1),
				new byte[32], U16(0x18), U16(0xFFFF), Cat(children));
		}

		private static byte[] Box(string type, params byte[][] parts)
		{
			byte[] body = Cat(parts);
			return Cat(U32((uint)(8 + body.Length)), Ascii(type), body);
		}

		private static byte[] Full(string type, uint versionAndFlags, params byte[][] parts)
		{
			return Box(type, Cat(U32(versionAndFlags), Cat(parts)));
		}

		private static byte[] Cat(params byte[][] parts)
		{
			return parts.SelectMany(p => p).ToArray();
		}

		private static byte[] Ascii(string text)
		{
			return Encoding.ASCII.GetBytes(text);
		}

		private static byte[] U16(int value)
		{
			return new[] { (byte)(value >> 8), (byte)value };
		}

		private static byte[] U32(uint value)
		{
			return new[] { (byte)(value >> 24), (byte)(value >> 16), (byte)(value >> 8), (byte)value };
		}
	}
}
