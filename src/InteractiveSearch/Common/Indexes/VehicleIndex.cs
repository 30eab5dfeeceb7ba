/*
 * Holds a vehicle search index made of an embedding, one color, a subclass and a drawn flag, and
 * compares it with another index. Two undrawn indexes compare by embedding distance against a
 * fixed 94.9. If either index is drawn, the comparison uses color distance against a threshold
 * chosen from this instance's color at construction. Serialize and Deserialize use a flat binary
 * layout that tolerates missing trailing fields.
 */
using System;
using System.IO;
using JetBrains.Annotations;
using Gardalor.Analysis;
using CommonTools;


namespace InteractiveSearch.Common.Indexes
{
	[Serializable]
	[GardalorSerializable]
	public class VehicleIndex : IMotionObjectIndex
	{
		/// <summary>
		/// Computed in the constructor from Color. Deserialize goes through the constructor, so
		/// this value is recomputed rather than read from the bytes.
		/// </summary>
		[field: NonSerialized] private readonly float _colorThreshold;

		public VehicleIndex([NotNull] float[] embedding, ObjectColor color, int objectSubClass, bool isDrawn)
		{
			Embedding     = embedding;
			Color         = color;
			IsDrawn       = isDrawn;
			ObjectSubClass = objectSubClass;
			_colorThreshold = GetThreshold(Color);
		}


		public PossibleClasses ObjectClass => PossibleClasses.Vehicle;
		public int                      ObjectSubClass { get; }
		public float[]                  Embedding      { get; }
		public ObjectColor              Color          { get; }
		public bool                     IsDrawn        { get; }

		/// <summary>
		/// dist stays float.MaxValue when the other index is not a VehicleIndex or when either
		/// subclass is 5. The color threshold is always this instance's, so a.Compare(b) and
		/// b.Compare(a) can give different results.
		/// </summary>
		public bool Compare(IMotionObjectIndex index, out float dist)
		{
			dist = float.MaxValue;

			if (!(index is VehicleIndex vehicleIndex))
				return false;

			if (!vehicleIndex.IsDrawn && !IsDrawn)
			{
				dist = IndexDistances.EmbeddingDistance(Embedding, vehicleIndex.Embedding);
				return dist < SimilarThreshold;
			}

			if (ObjectSubClass == 5 || vehicleIndex.ObjectSubClass == 5)
				return false;

			dist = IndexDistances.ColorDistance(Color, vehicleIndex.Color);
			return dist < _colorThreshold;
		}


		public double SimilarThreshold => GetSimilarThreshold();

		// IMotionObjectIndex names the subclass IndexId.
		public int IndexId => ObjectSubClass;

		double IMotionObjectIndex.Score => SimilarThreshold;


		public static double GetSimilarThreshold()
		{
			return 94.9;
		}

		/// <summary>
		/// Copies the bytes from SerializeRoutine through a second stream without changing them.
		/// Returns null when the embedding is null or empty, or when anything throws.
		/// </summary>
		public byte[] Serialize()
		{
			try
			{
				var bytes = SerializeRoutine();
				if (bytes != null && bytes.Length > 0)
				{
					using (var memStream = new MemoryStream(bytes.Length))
					{
						using (var bw = new BinaryWriter(memStream))
							bw.Write(bytes, 0, bytes.Length);

						memStream.Flush();
						return memStream.ToArray();
					}
				}
			}
			catch (Exception)
			{
				return null;
			}

			return null;
		}

		public static IMotionObjectIndex Deserialize(byte[] serializedData)
		{
			var drawnColor = false;
			try
			{
				// Input of 4 bytes or fewer, a non-positive embedding length, or any read error
				// gives null.
				if (serializedData != null && serializedData.Length > 4)
				{
					using (var memStream = new MemoryStream(serializedData))
					using (var br        = new BinaryReader(memStream))
					{
						var embeddingLength = br.ReadInt32();
						if (embeddingLength > 0)
						{
							var embedding = new float [embeddingLength];
							for (var i = 0; i < embeddingLength; i++)
								embedding [i] = (float) br.ReadDouble();

							var colorLength = br.ReadInt32();
							var color       = ObjectColor.Create(br.ReadBytes(colorLength));

							// The drawn flag and the subclass are optional at the end of the data.
							// A missing flag leaves false, and a failed subclass read leaves 0.
							if (br.BaseStream.Position < br.BaseStream.Length)
								drawnColor = br.ReadBoolean();

							var subClass = 0;
							try
							{
								subClass = br.ReadInt32();
							}
							catch (Exception)
							{
							}

							return new VehicleIndex(embedding, color, subClass, drawnColor);
						}
					}
				}
			}
			catch (Exception)
			{
				return null;
			}

			return null;
		}

		/// <summary>
		/// Checks the reference colors in order, and a color within 0.0001 of one of them gets that
		/// entry's threshold. Any other color gets 15.
		/// </summary>
		private static float GetThreshold(ObjectColor color)
		{
			//white #DEDDE5
			if (IndexDistances.ColorDistance(new ObjectColor(0xDE / 255f, 0xDD / 255f, 0xE5 / 255f), color) < 0.0001)
				return 10;
			//white #FFFFFF
			if (IndexDistances.ColorDistance(new ObjectColor(1f, 1f, 1f), color) < 0.0001)
				return 10;

			if (IndexDistances.ColorDistance(new ObjectColor(0x32 / 255f, 0x8C / 255f, 0x54 / 255f), color) < 0.0001)
				return 30;

			if (IndexDistances.ColorDistance(new ObjectColor(0x50 / 255f, 0x96 / 255f, 0xc4 / 255f), color) < 0.0001)
				return 25;

			if (IndexDistances.ColorDistance(new ObjectColor(0xaa / 255f, 0x82 / 255f, 0x46 / 255f), color) < 0.0001)
				return 30;

			if (IndexDistances.ColorDistance(new ObjectColor(0xf0 / 255f, 0xba / 255f, 0x24 / 255f), color) < 0.0001)
				return 32;

			return 15;
		}

		private byte[] SerializeRoutine()
		{
			try
			{
				if (Embedding != null && Embedding.Length > 0)
				{
					using (var memStream = new MemoryStream())
					{
						using (var bw = new BinaryWriter(memStream))
						{
							// The layout is: int32 count N, then N values as 8-byte doubles, int32
							// color length, the color bytes, a bool for IsDrawn and an int32
							// subclass. A 128-value embedding with 3 color bytes takes 4 + 1024 +
							// 4 + 3 + 1 + 4 = 1040 bytes.
							bw.Write(Embedding.Length);
							for (var i = 0; i < Embedding.Length; i++)
								bw.Write((double) Embedding [i]);

							var colorBytes = Color.Serialize();
							bw.Write(colorBytes.Length);
							bw.Write(colorBytes);
							bw.Write(IsDrawn);
							bw.Write(ObjectSubClass);
						}

						memStream.Flush();
						return memStream.ToArray();
					}
				}
			}
			catch (Exception ex)
			{
				PluginContext.LogManager?.LogException(ex, "Ошибка при сериализации VehicleIndex.");
			}

			return null;
		}
	}
}
