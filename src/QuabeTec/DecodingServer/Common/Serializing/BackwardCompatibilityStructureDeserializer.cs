using System;
using System.IO;
using System.Runtime.InteropServices;

namespace QuabeTec.DecodingServer.Common.Serializing
{
    /// <summary>
    /// Десериализатор структур ввиде байтовых массивов.
    /// </summary>
    /// <typeparam name="T">Целевой тип структуры.</typeparam>
    internal class BackwardCompatibilityStructureDeserializer<T> where T : struct, IBinaryStructure
    {
        private byte[] _internalBuffer;

        /// <summary>
        /// Десериализует структуру из начала массива.
        /// </summary>
        /// <param name="ptr">Указатель на десериализуемые данные, после десериализации указывает на следующие данные</param>
        /// <param name="dataSize">Размер данных, после десериализации содержит размер оставшихся данных.</param>
        /// <returns>Десериализованную структуру.</returns>
        public unsafe T Deserialize(ref IntPtr ptr, ref int dataSize)
        {
            // At least the four size bytes must be present.
            if (dataSize < 4)
                throw new InvalidDataException("Недостаточное количество данных");

            var writtenSize = Marshal.ReadInt32(ptr); // Размер записанной структуры. 
            // A size that is zero, negative or larger than the remaining data means a damaged
            // header.
            if (writtenSize <= 0 || dataSize < writtenSize)
                throw new InvalidDataException("Записан неверный размер структуры, заголовок поврежден");

            T result;
            // A written structure the same size or newer is read straight from the source; extra
            // trailing fields are skipped by advancing the full written size. Example: written 48,
            // current 40 means 40 bytes read, ptr moves 48.
            if (writtenSize >= StructureRealSize)
            {
                result = BinaryStructureCopier.Read<T>(ptr);
                ptr += writtenSize;
                dataSize -= writtenSize;
                // Size is rewritten to the current layout so the result looks like a native
                // structure.
                result.Size = StructureRealSize;
                return result;
            }

            // The buffer is cached per instance, so one deserializer must not be used from several
            // threads at once.
            if (_internalBuffer == null)
                _internalBuffer = new byte[StructureRealSize];
            Marshal.Copy(ptr, _internalBuffer, 0, writtenSize);
            // Fields missing from an older version read as zero. Example: written 32, current 40
            // means bytes 32..39 are cleared.
            Array.Clear(_internalBuffer, writtenSize, StructureRealSize - writtenSize);
            ptr += writtenSize;
            dataSize -= writtenSize;

            // The buffer is pinned only while marshalling; the structure is copied out by value.
            fixed (byte* bufferPtr = _internalBuffer)
                result = BinaryStructureCopier.Read<T>((IntPtr)bufferPtr);
            result.Size = StructureRealSize;
            return result;
        }

        /// <summary>
        /// Размер текущей реализации структуры.
        /// </summary>
        private int StructureRealSize { get; } = Marshal.SizeOf<T>();
    }
}
