/*
 * A plugin-registered motion-object index that wraps an IMotionObjectIndex descriptor and its
 * object class. SerializeRoutine writes a small binary record. DeserializeRoutine reads it back
 * and rebuilds the descriptor through IndexHelper.CreateIndex. CountPatternMatches compares this
 * index with the pattern indexes in IndexatorSearchParams and returns how many count as similar.
 * It has special cases for an empty pattern list and for the All condition.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Linq;

using Gardalor;
using Gardalor.Analysis;
using Gardalor.Analysis.VideoAnalysts;
using Gardalor.Archiving.InteractiveSearch;

namespace InteractiveSearch.Common;

[Serializable]
[GardalorSerializable]
public class McIndex : MotionObjectIndex, IPlugin
{
    public IMotionObjectIndex? ObjectIndex { get; set; }

    /// <summary>
    /// Compared with the FormatId of the search parameters in CountPatternMatches.
    /// </summary>
    public override Guid FormatId => new(0xaaefb04f, 0xd85a, 0x4a5f, 0x9f, 0x28, 0x78, 0xce, 0x49, 0x4b, 0xed, 0xcf);

    public Guid Id => new(0x2c7ba1aa, 0xead5, 0x4723, 0x85, 0xdf, 0x49, 0xb1, 0x0a, 0x4b, 0x04, 0xcd);
    public string Name => "Index V2";
    public string Manufacturer => "Example Vision, LLC";

    /// <summary>
    /// Set from the descriptor or from serialized data. GetObjectClass reads the descriptor
    /// instead.
    /// </summary>
    private PossibleClasses _objectClass;

    /// <summary>
    /// НЕ ИСПОЛЬЗОВАТЬ! Костыль для автофака.
    /// </summary>
    [Obsolete("НЕ ИСПОЛЬЗОВАТЬ! Костыль для автофака.", false)]
    public McIndex()
    {
    }

    /// <summary>
    /// The index must be non-null, because its class is read right away.
    /// </summary>
    public McIndex(IMotionObjectIndex index)
    {
        ObjectIndex = index;
        _objectClass = ObjectIndex.ObjectClass;
    }

    public void Initialize(IPluginHost host)
    {
        host.RegisterIndex(GetType());
    }

    protected override bool DeserializeRoutine(byte[] indexData)
    {
        try
        {
            // Empty or null data fails without logging.
            if (indexData == null || indexData.Length == 0)
            {
                return false;
            }

            using (MemoryStream stream = new MemoryStream(indexData))
            using (BinaryReader reader = new BinaryReader(stream))
            {
                // Layout: a block count, then for each block an int length and that many bytes,
                // which are skipped. After that come a version int, an optional class int and an
                // optional descriptor length with its bytes.
                int streamTypesCount = reader.ReadInt32();

                // Присутствие этого блока предусматривается в комментарии конкретного формата индекса
                if (streamTypesCount > 0)
                {
                    for (int j = 0; j < streamTypesCount; j++)
                    {
                        int streamType = reader.ReadInt32();

                        // Присутствие этого блока предусматривается в комментарии конкретного формата индекса
                        reader.ReadBytes(streamType);
                    }
                }

                McIndexVersion ver = (McIndexVersion)reader.ReadInt32();
                // Data from the old version, or data that ends after the version, succeeds without
                // changing the class or the descriptor.
                if (reader.BaseStream.Position >= reader.BaseStream.Length || ver == McIndexVersion.Old)
                {
                    return true;
                }

                _objectClass = (PossibleClasses)reader.ReadInt32();

                if (reader.BaseStream.Position < reader.BaseStream.Length)
                {
                    int descriptorLength = reader.ReadInt32();

                    // A zero length means no descriptor.
                    ObjectIndex = descriptorLength == 0 ? null : IndexHelper.CreateIndex(_objectClass, reader.ReadBytes(descriptorLength));
                }
                else
                {
                    ObjectIndex = null;
                }

                return true;
            }
        }
        catch (Exception ex)
        {
            // Truncated data makes a read throw, so it ends here as a logged failure.
            ErrorLogger.LogError(ex, "");
            return false;
        }
    }

    protected override byte[] SerializeRoutine()
    {
        try
        {
            using (MemoryStream stream = new())
            {
                using (BinaryWriter writer = new(stream))
                {
                    // A block count of 0 means the reader skips nothing.
                    writer.Write(0);

                    writer.Write((int)McIndexVersion.Latest);

                    // With a descriptor, the record holds the class, the length and the bytes, and
                    // a null buffer is written as length 0. Without a descriptor, only a single 0
                    // is written as the class and no length follows. On reading, that gives class
                    // 0, the end of the stream, and a null ObjectIndex.
                    if (ObjectIndex != null)
                    {
                        writer.Write((int)ObjectIndex.ObjectClass);
                        byte[] objDescriptorBuf = ObjectIndex.Serialize();
                        if (objDescriptorBuf != null)
                        {
                            writer.Write(objDescriptorBuf.Length);
                            writer.Write(objDescriptorBuf);
                        }
                        else
                        {
                            writer.Write(0);
                        }
                    }
                    else
                    {
                        writer.Write(0);
                    }
                }

                stream.Flush();
                return stream.ToArray();
            }
        }
        catch (Exception ex)
        {
            ErrorLogger.LogError(ex, "Ошибка при серилизации Index.");
            // A failure returns null rather than an array.
            return default!;
        }
    }

    public override int CountPatternMatches(object searchSettings, out float avgDist)
    {
        // avgDist keeps MaxValue unless a comparison path below resets it.
        avgDist = float.MaxValue;

        // Settings of any other type are treated as default search parameters.
        if (searchSettings is not IndexatorSearchParams indexatorParams)
        {
            indexatorParams = new IndexatorSearchParams();
        }

        // Совпадают ли форматы индексов?
        if (indexatorParams.FormatId != FormatId && indexatorParams.FormatId != Guid.Empty)
        {
            return -1;
        }

        // Cast throws if a pattern is not a MotionObjectIndex.
        List<MotionObjectIndex> patterns = indexatorParams.DeserializedPatternIndexes.Cast<MotionObjectIndex>().ToList();

        if (patterns.Count == 0)
        {
            var typeOfObjects = indexatorParams.TypeOfObjects;
            // With no patterns, class -1 in the list, or this index's own class, accepts the
            // object. Otherwise execution falls through. The loop then does nothing, and the
            // result is 0 with avgDist 0.
            if (typeOfObjects.Contains((PossibleClasses)(-1)) || typeOfObjects.Contains(GetObjectClass()))
            {
                return indexatorParams.GetSimilarCountToAcceptForIndexator();
            }
        }

        // Under All, a single similar pattern is enough to return the accept count, and no similar
        // pattern gives 0.
        if (indexatorParams.SearchCondition == SearchPatternCondition.All)
        {
            if (indexatorParams.DeserializedPatternIndexes == null || indexatorParams.DeserializedPatternIndexes.Count == 0)
            {
                return indexatorParams.GetSimilarCountToAcceptForIndexator();
            }

            bool anyMatch = false;
            foreach (MotionObjectIndex patternIndex in indexatorParams.DeserializedPatternIndexes)
            {
                // Each pattern is cast to McIndex and compared by descriptor. Without a descriptor
                // here, no pattern is similar.
                bool isSimilar = ObjectIndex != null && ObjectIndex.Compare(((McIndex)patternIndex).ObjectIndex!, out _);

                if (isSimilar)
                {
                    anyMatch = true;
                    break;
                }
            }

            if (!anyMatch)
            {
                return 0;
            }

            // Возвращаем, что все-найденные похожи
            return indexatorParams.GetSimilarCountToAcceptForIndexator();
        }

        if (ObjectIndex == null && patterns.Count > 0)
        {
            return 0;
        }

        // Suppose there are three patterns with distances 0.2, 0.4 and 0.9, and two of them count
        // as similar. The result is then 2 with avgDist 0.5.
        int similarCount = 0;
        avgDist = 0.0f;

        foreach (McIndex index in patterns)
        {
            // Проверка на похожесть объектов по индексу объекта
            bool isSimilar = ObjectIndex.Compare(index.ObjectIndex, out float objDist);

            if (isSimilar)
            {
                similarCount++;
            }

            avgDist += objDist;
        }

        if (patterns.Count > 0)
        {
            avgDist /= patterns.Count;
        }

        return similarCount;
    }

    /// <summary>
    /// Without a descriptor the class is -1, the same value CountPatternMatches checks for.
    /// </summary>
    public override PossibleClasses GetObjectClass() => ObjectIndex?.ObjectClass ?? (PossibleClasses)(-1);

    /// <summary>
    /// Requires a descriptor, since ObjectIndex is dereferenced.
    /// </summary>
    public override int GetObjectSubClass() => ObjectIndex!.IndexId;
}
