/*
 * Holds the cluster summaries of a classified object and converts them to and from bytes for
 * database storage. Serialize prefixes the body with the 16-byte GUID of the concrete type.
 * CreateFromBytes reads that GUID, creates a HumanIndex or CarIndex, and passes the rest to
 * DeserializeBody. Clone is a round trip through these two, so it yields null whenever
 * serialization does.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

using Gardalor.Analysis;
using Gardalor.Analysis.Sync;
using ArchiveChannel;

using Gardalor.Analysis.ObjectIndexing;

/// <summary>
/// Коллекция точек находящихся в классифицированном объекте 
/// </summary>
public abstract class ObjectIndex : ICloneable
{
	#region Методы

	/// <summary>
	/// Only these two GUIDs are recognised when reading; any other prefix makes CreateFromBytes
	/// return null.
	/// </summary>
	private static readonly Guid HumanIndexId = typeof(Gardalor.Analysis.ObjectIndexing.HumanIndex).GUID;
	private static readonly Guid CarIndexId = typeof(Gardalor.Analysis.ObjectIndexing.CarIndex).GUID;

	private const int GuidSize = 16;

	public bool UseDenseClustering;
	public bool IsFinalized;

	public abstract PossibleClasses ObjectClass { get; }

	public List<ClusterSummary> Samples = new List<ClusterSummary>();

	/// <summary>
	/// Stays NaN unless assigned or read from stored bytes.
	/// </summary>
	public double Score = double.NaN;
	/// <summary>
	/// Байт, который хранит в себе тип анализируемых
	/// объектов для хранения в базе данных
	/// </summary>
	public const byte DefaultVersion = 0;

	public abstract double ComputeDistance(
		ObjectIndex other,
		ObjectFeatures features,
		ComputeContext context);

	public abstract double ComputeClusterDistance(
		List<Cluster> clusters,
		ObjectFeatures features,
		ComputeContext context);

	/// <summary>
	/// Compares exact runtime types, so a subclass instance does not match its base.
	/// </summary>
	public bool IsSameType(ObjectIndex other)
	{
		return GetType() == other.GetType();
	}

	/// <summary>
	/// Сериализация объекта в массив байт - используется для
	/// хранения в БД
	/// </summary>
	public byte[] Serialize()
	{
		try
		{
			byte[] body = SerializeBody();

			// A null or empty body, which happens whenever Samples is empty, makes the whole
			// result null.
			if (body != null && body.Length > 0)
			{
				using (MemoryStream stream = new MemoryStream(GuidSize + body.Length))
				{
					using (BinaryWriter writer = new BinaryWriter(stream))
					{
						Guid typeId = GetType().GUID;
						writer.Write(typeId.ToByteArray());
						writer.Write(body, 0, body.Length);
					}

					stream.Flush();

					return stream.ToArray();
				}
			}
		}
		catch (Exception)
		{
			return null;
		}

		return null;
	}

	protected bool DeserializeBody(byte[] data)
	{
		try
		{
			if (data != null && data.Length > 0)
			{
				using (MemoryStream stream = new MemoryStream(data))
				{
					using (BinaryReader reader = new BinaryReader(stream))
					{
						// The body is an Int32 count, then count summaries of 73 bytes each, then
						// UseDenseClustering, IsFinalized and Score. A count of zero or less
						// leaves Samples as it was.
						int count = reader.ReadInt32();

						if (count > 0)
						{
							Samples = new List<ClusterSummary>(count);

							for (int k = 0; k < count; k++)
							{
								// Each summary's ToBytes must produce exactly 73 bytes, or every
								// later read is misaligned.
								ClusterSummary summary = new ClusterSummary(reader.ReadBytes(73));

								Samples.Add(summary);
							}
						}

						// The trailing fields are read only while bytes remain, so a shorter body
						// still loads and the missing fields keep their current values.
						if (reader.BaseStream.Position < reader.BaseStream.Length)
						{
							UseDenseClustering = reader.ReadBoolean();
						}

						if (reader.BaseStream.Position < reader.BaseStream.Length)
						{
							IsFinalized = reader.ReadBoolean();
						}

						if (reader.BaseStream.Position < reader.BaseStream.Length)
						{
							Score = reader.ReadDouble();
						}

						return true;
					}
				}
			}

			return false;
		}
		catch (Exception e)
		{
			Logger.Error(e, "");
			return false;
		}
	}

	protected byte[] SerializeBody()
	{
		try
		{
			if (Samples != null &&
				Samples.Count > 0)
			{
				using (MemoryStream stream = new MemoryStream())
				{
					using (BinaryWriter writer = new BinaryWriter(stream))
					{
						writer.Write(Samples.Count);

						foreach (ClusterSummary summary in Samples)
						{
							writer.Write(summary.ToBytes());
						}

						writer.Write(UseDenseClustering);
						writer.Write(IsFinalized);
						writer.Write(Score);
					}

					stream.Flush();

					// ToArray still returns the contents after the writer has closed the stream.
					return stream.ToArray();
				}
			}
		}
		catch (Exception e)
		{
			Logger.Error(e,
				"Ошибка при серилизации PeopleVideoObjectIndex.");
		}

		return null;
	}

	/// <summary>
	/// Десериализация объекта из массива байт, используется для чтения из БД
	/// </summary>
	public static ObjectIndex CreateFromBytes(byte[] data)
	{
		try
		{
			// Input must be longer than the GUID. Anything shorter, an unknown GUID, or a failed
			// body read yields null.
			if (data != null && data.Length > GuidSize)
			{
				using (MemoryStream stream = new MemoryStream(data))
				{
					using (BinaryReader reader = new BinaryReader(stream))
					{
						ObjectIndex index = null;

						Guid typeId = new Guid(reader.ReadBytes(GuidSize));

						if (typeId == HumanIndexId)
						{
							index = new HumanIndex();
						}
						else if (typeId == CarIndexId)
						{
							index = new CarIndex();
						}
						else
						{
							throw new Exception("Classified Object has unknown ID");
						}

						if (!index.DeserializeBody(reader.ReadBytes(data.Length - GuidSize)))
						{
							return null;
						}

						return index;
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

	public object Clone()
	{
		return CreateFromBytes(Serialize());
	}

	#endregion
}
