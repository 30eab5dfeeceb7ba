/*
 * Index for miscellaneous objects that carries only a subclass number and never matches another
 * index. Serialize writes that number as a four-byte integer and Deserialize reads it back; both
 * return null instead of throwing on failure.
 */
using System;
using System.IO;

namespace InteractiveSearch.Common.Indexes
{
    #region Misc index

    [Serializable]
    [System.AlarusSerializableAttribute]
    public class MiscIndex : IMotionObjectIndex
    {
        public MiscIndex(int objectSubClass)
        {
            this.ObjectSubClass = objectSubClass;
        }

        public Gardalor.Analysis.PossibleClasses ObjectClass => Gardalor.Analysis.PossibleClasses.Misc;

        public int ObjectSubClass { get; }

        /// <summary>
        /// Сравнение данного индекса с другим индексом.
        /// </summary>
        /// <param name="index">Другой индекс.</param>
        /// <param name="dist">Расстояние между индексами.</param>
        /// <returns>Флаг, показывающий, что индексы равны.</returns>
        public bool Compare(IMotionObjectIndex index, out float dist)
        {
            // No distance is defined for this class, so every comparison reports the largest float
            // and no match.
            dist = float.MaxValue;
            return false;
        }

        public double SimilarThreshold => 0;


        // IMotionObjectIndex names the subclass IndexId and the similarity threshold Score.

        public int IndexId => ObjectSubClass;


        public double Score => SimilarThreshold;

        /// <summary>
        /// Cериализация индекса в байтовый массив.
        /// </summary>
        public byte[] Serialize()
        {
            try
            {
                using (var stream = new MemoryStream())
                {
                    using (var writer = new BinaryWriter(stream))
                    {
                        // The stream holds exactly the four bytes of the subclass; the writer is
                        // disposed before ToArray, so its buffer is flushed.
                        writer.Write(ObjectSubClass);
                    }
                    stream.Flush();
                    return stream.ToArray();
                }
            }
            catch (Exception e)
            {
                // A failure is logged when a log manager is present, and null is returned to the
                // caller.
                PluginContext.LogManager?.LogException(e, "Ошибка при сериализации MiscIndex.");
                return null;
            }
        }

        /// <summary>
        /// Десериализация индекса.
        /// </summary>
        /// <param name="serializedData">Байтовый массив, содержащий сериализованные данные.</param>
        public static IMotionObjectIndex Deserialize(byte[] serializedData)
        {
            try
            {
                // Null or fewer than four bytes give null; any bytes after the first integer are
                // ignored.
                if (serializedData == null || 
                    serializedData.Length < sizeof(int)) return null;

                using (var stream = new MemoryStream(serializedData))
                using (var reader = new BinaryReader(stream))
                {
                    // int
                    var objectSubClass = reader.ReadInt32();

                    // The subclass is the only state, so a serialize and deserialize round trip
                    // restores the same ObjectSubClass.
                    return new MiscIndex(objectSubClass);
                }
            }
            catch (Exception) { return null; }
        }
    }
    #endregion
}
