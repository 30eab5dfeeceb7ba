using System;
using System.IO;

namespace Gardalor.Analysis
{
    /// <summary>
    /// Represents an object color with RGB values.
    /// </summary>
    [Serializable]
    [GardalorSerializable]
    public class ObjectColor
    {
        private readonly float _r;
        private readonly float _g;
        private readonly float _b;

        /// <summary>
        /// Initializes a new instance of the ObjectColor class.
        /// </summary>
        /// <param name="r">The red component value.</param>
        /// <param name="g">The green component value.</param>
        /// <param name="b">The blue component value.</param>
        public ObjectColor(float r, float g, float b)
        {
            _r = r;
            _g = g;
            _b = b;
        }

        /// <summary>
        /// Gets the red component value.
        /// </summary>
        public float R => _r;

        /// <summary>
        /// Gets the green component value.
        /// </summary>
        public float G => _g;

        /// <summary>
        /// Gets the blue component value.
        /// </summary>
        public float B => _b;

        /// <summary>
        /// Serializes the ObjectColor instance to a byte array.
        /// </summary>
        /// <returns>The serialized byte array, or null if serialization fails.</returns>
        public byte[] Serialize()
        {
            try
            {
                using (var ms = new MemoryStream())
                {
                    using (var writer = new BinaryWriter(ms))
                    {
                        // Each float is widened to double, giving 24 bytes in R, G, B order;
                        // Create must read three doubles in the same order.
                        writer.Write((double) R);
                        writer.Write((double) G);
                        writer.Write((double) B);
                    }

                    // The writer is already disposed here, so its data has been flushed into the
                    // stream; ToArray still works on a closed MemoryStream.
                    ms.Flush();
                    return ms.ToArray();
                }
            }
            catch (Exception)
            {
                // Any failure returns null instead of throwing, so callers must check for null.
                return null;
            }
        }

        /// <summary>
        /// Creates a new instance of the ObjectColor class by deserializing the given byte array.
        /// </summary>
        /// <param name="buffer">The byte array containing the serialized ObjectColor data.</param>
        /// <returns>A new instance of the ObjectColor class if deserialization succeeds, or null if deserialization fails or the buffer is null.</returns>
        public static ObjectColor Create(byte[] buffer)
        {
            try
            {
                if (buffer != null)
                {
                    using (var ms = new MemoryStream(buffer))
                    {
                        using (var reader = new BinaryReader(ms))
                        {
                            // Narrowing back to float returns the original value, since float to
                            // double is exact; a buffer shorter than 24 bytes throws and yields
                            // null.
                            float r = (float) reader.ReadDouble();
                            float g = (float) reader.ReadDouble();
                            float b = (float) reader.ReadDouble();

                            return new ObjectColor(r, g, b);
                        }
                    }
                }
            }
            catch (Exception)
            {
                return null;
            }

            // A null buffer also returns null instead of throwing.
            return null;
        }
    }
}
