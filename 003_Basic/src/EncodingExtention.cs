using System;
using System.Text;
using Gardalor;

/// <summary> Данный класс реализует методы расширения для классов кодирования.</summary>
public static class EncodingExtention
{
    /// <summary> Метод преобразования строки в массив байтов определенной кодировки.</summary>
    /// <param name="encoding">Класс кодирования.</param>
    /// <param name="str">Десериализуемая строка.</param>
    /// <param name="bytesMemoryManager">Менеджер ответственный за создание заранее заданного буфера для записи строк.</param>
    public static IReferencedBytes ToReferencedBytes(this Encoding encoding, string str, IBytesMemoryManager bytesMemoryManager)
    {
        // The buffer is sized for the worst case, e.g. UTF-8 with 10 characters reserves 33 bytes.
        var counterMaxBytes = encoding.GetMaxByteCount(str.Length);

        using (var referencedBytes = bytesMemoryManager.CreateReferencedBytes(counterMaxBytes))
        {
            var countOfWriteByte = encoding.GetBytes(str, 0, str.Length, referencedBytes.Buffer, referencedBytes.Offset);

            // The result spans only the bytes actually written, starting at the buffer's offset.
            return referencedBytes.CreateSubReferencedBytes(0, countOfWriteByte);
        }
    }

    /// <summary> Метод преобразования массива байтов определенной кодировки в строку.</summary>
    /// <param name="encoding">Класс кодирования.</param>
    /// <param name="referencedBytes">Неуправляемый массив байт для десериализации строки.</param>
    /// <returns>Строка.</returns>
    public static string GetStringFromReferencedBytes(this Encoding encoding, IReferencedBytes referencedBytes)
    {
        // Decodes exactly Length bytes from Offset in the shared buffer.
        return encoding.GetString(referencedBytes.Buffer, referencedBytes.Offset, referencedBytes.Length);
    }
}
