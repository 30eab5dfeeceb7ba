/*
 * Index for a person that combines an appearance embedding, a list of colors and a flag marking
 * the object as drawn. Compare uses the embedding only when neither side is drawn and otherwise
 * compares the first two colors with the CIEDE2000 distance. Serialize takes its bytes from
 * SerializeRoutine: the embedding length and values as doubles, the color count, each color's
 * length and bytes, then the drawn flag. Deserialize reads the same layout back and treats the
 * trailing flag as optional.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Gardalor.Analysis;

namespace InteractiveSearch.Common.Indexes
{
    #region Person index

    [Serializable]
    [System.AlarusSerializableAttribute]
    public class PersonIndex : IMotionObjectIndex
    {
        public PersonIndex(float[] embedding, List<ObjectColor> colors, bool isDrawn)
        {
            Embedding = embedding;
            Colors = colors;
            IsDrawn = isDrawn;
        }

        public PossibleClasses ObjectClass => PossibleClasses.Person;

        public int ObjectSubClass => 0;

        public float[] Embedding { get; }

        public List<ObjectColor> Colors { get; }

        public bool IsDrawn { get; }

        /// <summary>
        /// Сравнение данного индекса с другим индексом.
        /// </summary>
        /// <param name="index">Другой индекс.</param>
        /// <param name="dist">Расстояние между индексами.</param>
        /// <returns>Флаг, показывающий, что индексы равны.</returns>
        public bool Compare(IMotionObjectIndex index, out float dist)
        {
            // The largest float is reported whenever no distance applies, such as for an index
            // that is not a person.
            dist = float.MaxValue;

            if (!(index is PersonIndex pi)) return false;

            // With two non-drawn persons, the Euclidean embedding distance is compared against 50,
            // so a distance of 49.9 matches and 50 does not.
            if (!pi.IsDrawn && 
                !IsDrawn)
            {
                dist = IndexDistances.EmbeddingDistance(Embedding, pi.Embedding);
                return dist < SimilarThreshold;
            }

            // If either side is drawn, both indexes must hold at least two colors; the first and
            // second colors are compared separately, and dist reports their mean.
            var distUp = IndexDistances.WeightedColorDistance(Colors[0], IsDrawn, pi.Colors[0], pi.IsDrawn);
            var distLow = IndexDistances.WeightedColorDistance(Colors[1], IsDrawn, pi.Colors[1], pi.IsDrawn);
            dist = (distLow + distUp) / 2f;

            // Both per-color distances must fall under their limits; WeightedColorDistance returns
            // 0 when a blue component is negative, so such a color always passes its check.
            if (distUp < 0.055 &&
                distLow < 0.060)
            {
                return true;
            }

            return false;
        }

        public double SimilarThreshold => GetSimilarThreshold();


        // IMotionObjectIndex names the subclass IndexId and the similarity threshold Score.

        public int IndexId => ObjectSubClass;


        public double Score => SimilarThreshold;

        /// <summary>
        /// Fixed embedding-distance limit used by Compare and exposed through SimilarThreshold and
        /// Score.
        /// </summary>
        public static double GetSimilarThreshold()
        {
            return 50;
        }

        /// <summary>
        /// Cериализация индекса в байтовый массив.
        /// </summary>
        public byte[] Serialize()
        {
            try
            {
                var serializeProcedure = SerializeRoutine();

                // An index without an embedding serializes to null, not to an empty array.
                if (serializeProcedure == null || serializeProcedure.Length == 0) return null;

                using (var stream = new MemoryStream(serializeProcedure.Length))
                {
                    using (var writer = new BinaryWriter(stream))
                    {
                        writer.Write(serializeProcedure, 0, serializeProcedure.Length);
                    }
                    stream.Flush();
                    return stream.ToArray();
                }
            }
            catch (Exception) { return null; }
        }

        /// <summary>
        /// Десериализация индекса.
        /// </summary>
        /// <param name="serializedData">Байтовый массив, содержащий 
        /// сериализованные данные.</param>
        public static IMotionObjectIndex Deserialize(byte[] serializedData)
        {
            // Default value.
            var isDrawn = false;

            try
            {
                // At least one byte beyond the leading length is required, and a non-positive
                // embedding length also gives null.
                if (serializedData == null ||
                    serializedData.Length <= sizeof(int)) return null;

                using (var stream = new MemoryStream(serializedData))
                using (var reader = new BinaryReader(stream))
                {
                    // int
                    var embeddingLength = reader.ReadInt32();
                    if (embeddingLength <= 0) return null;

                    // float[]
                    var embedding = new float[embeddingLength];
                    // Values are stored as doubles and narrowed back to float, matching
                    // SerializeRoutine.
                    for (var i = 0; i < embeddingLength; i++)
                    {
                        embedding[i] = (float) reader.ReadDouble();
                    }

                    // int 
                    var colorsCount = reader.ReadInt32();
                    // Each color is read as a length prefix followed by that many bytes and
                    // rebuilt by ObjectColor.Create.
                    var colors = new List<ObjectColor>();
                    for (var i = 0; i < colorsCount; i++)
                    {
                        // int
                        var colorLength = reader.ReadInt32();

                        // byte[] (colorLength)
                        var serializedColor = reader.ReadBytes(colorLength);
                        var color = ObjectColor.Create(serializedColor);

                        colors.Add(color);
                    }

                    // Data that ends after the colors leaves IsDrawn false.
                    if (stream.Position < stream.Length)
                    {
                        // bool
                        isDrawn = reader.ReadBoolean();
                    }

                    // Truncated or malformed data throws inside the reader, and the catch turns
                    // that into null.
                    return new PersonIndex(embedding, colors, isDrawn);
                }
            }
            catch (Exception) { return null; }
        }

        /// <summary>
        /// Cериализация индекса в байтовый массив.
        /// </summary>
        private byte[] SerializeRoutine()
        {
            try
            {
                if (Embedding == null || Embedding.Length == 0) return null;

                using (var stream = new MemoryStream())
                using (var writer = new BinaryWriter(stream))
                {
                    // int + double[]
                    writer.Write(Embedding.Length);
                    // Each float is widened to an eight-byte double, so an embedding of 128 values
                    // takes 4 + 128 × 8 = 1028 bytes.
                    for (var i = 0; i < Embedding.Length; i++)
                    {
                        writer.Write((double) Embedding[i]);
                    }

                    // int + int[] + byte[]
                    writer.Write(Colors.Count);
                    for (var i = 0; i < Colors.Count; i++)
                    {
                        // int[] + byte[]
                        var byteColor = Colors[i].Serialize();
                        // The length prefix lets Deserialize read each color without knowing its
                        // serialized size.
                        writer.Write(byteColor.Length);
                        writer.Write(byteColor);
                    }

                    // bool
                    writer.Write(IsDrawn);
                    stream.Flush();
                    return stream.ToArray();
                }
            }
            catch (Exception e)
            {
                PluginContext.LogManager?.LogException(e, "Ошибка при сериализации PersonIndex.");
                return null;
            }
        }

        /// <summary>
        /// Returns a per-color tolerance of 0.025, 0.025, 0.01 or 0.02 when the color lies within
        /// 0.0001 Lab units of one of four reference colors, checked in that order, and 0.05
        /// otherwise.
        /// </summary>
        private static float GetThreshold(ObjectColor color)
        {
            if (IndexDistances.ColorDistance(new ObjectColor(1, 1, 1), color) < 0.0001) return 0.025f;

            if (IndexDistances.ColorDistance(new ObjectColor(
                        222f / 255f, 221f / 255f, 229f / 255f), color) < 0.0001) return 0.025f;

            if (IndexDistances.ColorDistance(new ObjectColor(
                        212f / 255f, 184f / 255f, 157f / 255f), color) < 0.0001) return 0.01f;

            if (IndexDistances.ColorDistance(new ObjectColor(
                        162f / 255f, 207f / 255f, 234f / 255f), color) < 0.0001) return 0.02f;

            return 0.05f;
        }
    }
    #endregion
}
