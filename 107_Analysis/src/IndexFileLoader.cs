/*
 * Reads a serialized index file laid out as a 32-bit length followed by that many bytes, which
 * IndexSerializer turns into a MacroscopIndex. Both methods return null on any failure or when the
 * result is of another type.
 */
using System;
using System.IO;
using Gardalor.Analysis;
using Gardalor.Analysis.ObjectIndexing;

public static class IndexFileLoader
{
    public static ObjectIndex TryLoadIndexData(string filename)
    {
        try
        {
            var obj = LoadIndexFile(filename);
            return obj == null ? null : obj.Pattern;
        }
        catch (Exception)
        {
            return null;
        }
    }

    public static MacroscopIndex LoadIndexFile(string filename)
    {
        try
        {
            using (var file = new FileStream(filename, FileMode.Open, FileAccess.Read, FileShare.Read))
            {
                using (var reader = new BinaryReader(file))
                {
                    int datasize = reader.ReadInt32();
                    // If the file is shorter than datasize, ReadBytes returns the fewer bytes
                    // available rather than throwing.
                    byte[] data = reader.ReadBytes(datasize);

                    object pIndex = IndexSerializer.GetInstance().Deserialize(data);
                    return pIndex as MacroscopIndex;
                }
            }
        }
        catch (Exception)
        {
            return null;
        }
    }
}
