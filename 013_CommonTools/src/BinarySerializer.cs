using System;
using System.IO;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;

// ReSharper disable once CheckNamespace
public static partial class BinarySerializer
{
    /// <summary>
    ///     Сериализует объект в поток.
    /// </summary>
    /// <param name="obj">Объект для сериализации.</param>
    /// <returns>Массив байт с данными объекта.</returns>
    public static byte[] Serialize(object obj)
    {
        if (obj == null)
            throw new ArgumentNullException("obj");
        return SerializeObjectToMemoryStream(obj);
    }

    /// <summary>
    ///     Сериализует объект в поток.
    /// </summary>
    /// <param name="stream">Поток данных.</param>
    /// <param name="obj">Объект для сериализации.</param>
    public static void Serialize(Stream stream, object obj)
    {
        if (stream == null)
            throw new ArgumentNullException("stream");
        if (obj == null)
            throw new ArgumentNullException("obj");
        SerializeObjectToMemoryStream(stream, obj);
    }

    /// <summary>
    ///     Сериализует объект в поток.
    /// </summary>
    /// <param name="stream">Поток данных.</param>
    /// <param name="obj">Объект для сериализации.</param>
    /// <param name="sb">
    ///     Binder для десериализации. Если передается в Serialize, то также должен передаваться и в
    ///     Deserialize
    /// </param>
    public static void Serialize(Stream stream, object obj, SerializationBinder sb)
    {
        if (stream == null)
            throw new ArgumentNullException("stream");
        if (obj == null)
            throw new ArgumentNullException("obj");
        if (sb == null)
            throw new ArgumentNullException("sb");
        SerializeObjectToMemoryStream(stream, obj, sb);
    }

    /// <summary>
    ///     Десериализует данные из потока.
    /// </summary>
    /// <param name="bytes">
    ///     Поток данных для десериализации. Не должен быть null.
    /// </param>
    /// <returns>
    ///     Десериализованный объект.
    /// </returns>
    public static object Deserialize3(byte[] bytes)
    {
        if (bytes == null)
            throw new ArgumentNullException("bytes");

        return DeserializeObject<object>(bytes, null);
    }

    /// <summary>
    ///     Десериализует данные из потока.
    /// </summary>
    /// <param name="bytes">
    ///     Поток данных для десериализации. Не должен быть null.
    /// </param>
    /// <param name="sb">
    ///     Binder для десериализации.
    /// </param>
    /// <returns>
    ///     Десериализованный объект.
    /// </returns>
    public static object Deserialize2(byte[] bytes, SerializationBinder sb)
    {
        if (bytes == null)
            throw new ArgumentNullException("bytes");
        if (sb == null)
            throw new ArgumentNullException("sb");

        return DeserializeObject<object>(bytes, sb);
    }

    /// <summary>
    ///     Десериализует данные из потока.
    /// </summary>
    /// <param name="stream">
    ///     Поток данных для десериализации. Не должен быть null.
    /// </param>
    /// <returns>
    ///     Десериализованный объект.
    /// </returns>
    public static object Deserialize5(Stream stream)
    {
        return DeserializeObject<object>(stream, null);
    }

    /// <summary>
    ///     Десериализует данные из потока.
    /// </summary>
    /// <param name="stream">
    ///     Поток данных для десериализации. Не должен быть null.
    /// </param>
    /// <param name="sb">
    ///     Binder для десериализации.
    /// </param>
    /// <returns>
    ///     Десериализованный объект.
    /// </returns>
    public static object Deserialize4(Stream stream, SerializationBinder sb)
    {
        if (stream == null)
            throw new ArgumentNullException("stream");
        if (sb == null)
            throw new ArgumentNullException("sb");

        return DeserializeObject<object>(stream, sb);
    }

    /// <summary>
    ///     Десериализует данные из потока.
    /// </summary>
    /// <param name="bytes">
    ///     Поток данных для десериализации. Не должен быть null.
    /// </param>
    /// <returns>
    ///     Десериализованный объект.
    /// </returns>
    public static T Deserialize<T>(byte[] bytes) where T : class
    {
        if (bytes == null)
            throw new ArgumentNullException("bytes");

        return DeserializeObject<T>(bytes, null);
    }

    /// <summary>
    ///     Десериализует данные из потока.
    /// </summary>
    /// <param name="bytes">
    ///     Поток данных для десериализации. Не должен быть null.
    /// </param>
    /// <param name="sb">
    ///     Binder для десериализации.
    /// </param>
    /// <returns>
    ///     Десериализованный объект.
    /// </returns>
    public static T Deserialize<T>(byte[] bytes, SerializationBinder sb)
    {
        if (bytes == null)
            throw new ArgumentNullException("bytes");
        if (sb == null)
            throw new ArgumentNullException("sb");

        return DeserializeObject<T>(bytes, sb);
    }

    /// <summary>
    ///     Десериализует данные из потока.
    /// </summary>
    /// <param name="stream">
    ///     Поток данных для десериализации. Не должен быть null.
    /// </param>
    /// <returns>
    ///     Десериализованный объект.
    /// </returns>
    public static T Deserialize<T>(Stream stream)
    {
        if (stream == null)
            throw new ArgumentNullException("stream");

        return DeserializeObject<T>(stream, null);
    }

    /// <summary>
    ///     Десериализует данные из потока.
    /// </summary>
    /// <param name="stream">
    ///     Поток данных для десериализации. Не должен быть null.
    /// </param>
    /// <param name="sb">
    ///     Binder для десериализации.
    /// </param>
    /// <returns>
    ///     Десериализованный объект.
    /// </returns>
    public static T Deserialize<T>(Stream stream, SerializationBinder sb)
    {
        if (stream == null)
            throw new ArgumentNullException("stream");
        if (sb == null)
            throw new ArgumentNullException("sb");

        return DeserializeObject<T>(stream, sb);
    }

    /// <summary>
    ///     Сериализует объект в поток. И возвращает набор байт.
    /// </summary>
    /// <param name="obj">Объект для сериализации.</param>
    /// <returns>Массив байт с данными объекта.</returns>
    public static byte[] TrySerialize(this object obj)
    {
        try
        {
            return SerializeObjectToMemoryStream(obj);
        }
        catch (Exception)
        {
        }

        return null;
    }

    /// <summary>
    ///     Сериализует объект в поток. И возвращает строку Base64.
    /// </summary>
    /// <param name="obj">Объект для сериализации.</param>
    /// <returns>Строка Base64 с данными объекта.</returns>
    public static string TrySerializeToBase64(object obj)
    {
        try
        {
            byte[] serializedBytes = SerializeObjectToMemoryStream(obj);
            if (serializedBytes == null)
                return null;
            return Convert.ToBase64String(serializedBytes);
        }
        catch (Exception)
        {
        }

        return null;
    }

    /// <summary>
    ///     Десериализует данные из потока.
    /// </summary>
    /// <param name="base64Bytes">
    ///     Набор байт,сериализованных в Base64 для десериализации. Не должен быть null.
    /// </param>
    /// <returns>
    ///     Десериализованный объект.
    /// </returns>
    public static object TryDeserializeFromBase64(string base64Bytes)
    {
        try
        {
            return DeserializeObject<object>(Convert.FromBase64String(base64Bytes), null);
        }
        catch (Exception)
        {
        }

        return null;
    }

    /// <summary>
    ///     Десериализует данные из потока.
    /// </summary>
    /// <param name="bytes">
    ///     Поток данных для десериализации. Не должен быть null.
    /// </param>
    /// <returns>
    ///     Десериализованный объект.
    /// </returns>
    public static object DeserializeSafe(byte[] bytes)
    {
        try
        {
            return DeserializeObject<object>(bytes, null);
        }
        catch (Exception)
        {
        }

        return null;
    }

    /// <summary>
    ///     Десериализует данные из потока.
    /// </summary>
    /// <param name="bytes">
    ///     Поток данных для десериализации. Не должен быть null.
    /// </param>
    /// <param name="sb">Binder для десериализации.</param>
    /// <returns>
    ///     Десериализованный объект.
    /// </returns>
    public static object DeserializeSafe(byte[] bytes, SerializationBinder sb)
    {
        try
        {
            return DeserializeObject<object>(bytes, sb);
        }
        catch (Exception)
        {
        }
        return null;
    }

    /// <summary>
    ///     Десериализует данные из потока.
    /// </summary>
    /// <param name="stream">
    ///     Поток данных для десериализации. Не должен быть null.
    /// </param>
    /// <returns>
    ///     Десериализованный объект.
    /// </returns>
    public static object DeserializeSafe(MemoryStream stream)
    {
        try
        {
            return DeserializeObject<object>(stream, null);
        }
        catch (Exception)
        {
        }

        return null;
    }

    /// <summary>
    ///     Клонирует объект используя сериализацию.
    /// </summary>
    /// <typeparam name="T">Тип объекта для клонирования.</typeparam>
    /// <param name="value">Объект для клонирования.</param>
    /// <returns>Копия переданного объекта.</returns>
    public static T DeepClone<T>(T value)
    {
        using (var stream = new MemoryStream())
        {
            SerializeObjectToMemoryStream(stream, value);
            stream.Position = 0;
            return DeserializeObject<T>(stream, null);
        }
    }

    #region Serialize

    /// <summary>
    ///     Сериализует объект в поток.
    /// </summary>
    private static byte[] SerializeObjectToMemoryStream(object obj)
    {
        using (var stream = new MemoryStream())
        {
            SerializeObjectToMemoryStream(stream, obj, null);
            return stream.ToArray();
        }
    }

    /// <summary>
    ///     Сериализует объект в поток.
    /// </summary>
    private static void SerializeObjectToMemoryStream(Stream stream, object obj, SerializationBinder sb = null)
    {
        try
        {
        }
        finally
        {
            BinaryFormatter formatter = new BinaryFormatter();
            formatter.Binder = sb;
            formatter.Serialize(stream, obj);
        }
    }

    #endregion // Serialize

    #region Deserialize

    /// <summary>
    ///     Десериализует данные из потока.
    /// </summary>
    private static T DeserializeObject<T>(byte[] bytes, SerializationBinder sb = null)
    {
        using (var stream = new MemoryStream(bytes))
            return DeserializeObject<T>(stream, sb);
    }

    /// <summary>
    ///     Десериализует данные из потока.
    /// </summary>
    private static T DeserializeObject<T>(Stream stream, SerializationBinder sb = null)
    {
        T result;
        try
        {
        }
        finally
        {
            BinaryFormatter formatter = new BinaryFormatter();
            formatter.Binder = new SafeSerializationBinder(sb);
            result = (T)formatter.Deserialize(stream);
        }
        return result;
    }

    #endregion // Deserialize
}
