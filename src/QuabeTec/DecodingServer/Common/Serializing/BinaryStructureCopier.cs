using System;
using System.Reflection;
using System.Runtime.InteropServices;

namespace QuabeTec.DecodingServer.Common.Serializing
{
    /// <summary>
    /// Копирует структуру заголовка в разделяемую память и обратно поле за полем, в той раскладке, которую ей даёт
    /// Marshal.StructureToPtr (смещения Marshal.OffsetOf; DateTime - дата OLE Automation в 8 байтах, bool - BOOL в 4
    /// байтах; поля Int32, Int64 и перечисления над ними - как есть), там, где маршалер отказывается от полей DateTime (Mono).
    /// Структуры без полей DateTime копирует сам маршалер.
    /// </summary>
    internal static class BinaryStructureCopier
    {
        public static void Write<T>(T structure, IntPtr ptr) where T : struct
        {
            if (!Layout<T>.HasDateTime)
            {
                Marshal.StructureToPtr(structure, ptr, true);
                return;
            }
            object boxed = structure;
            for (int i = 0; i < Layout<T>.Fields.Length; i++)
            {
                var target = ptr + Layout<T>.Offsets[i];
                var value = Layout<T>.Fields[i].GetValue(boxed);
                var type = Layout<T>.Types[i];
                if (type == typeof(DateTime))
                    Marshal.WriteInt64(target, BitConverter.DoubleToInt64Bits(((DateTime)value).ToOADate()));
                else if (type == typeof(bool))
                    Marshal.WriteInt32(target, (bool)value ? 1 : 0);
                else if (type == typeof(Guid))
                    Marshal.Copy(((Guid)value).ToByteArray(), 0, target, 16);
                else if (type == typeof(int))
                    Marshal.WriteInt32(target, Convert.ToInt32(value));
                else if (type == typeof(long))
                    Marshal.WriteInt64(target, Convert.ToInt64(value));
                else
                    throw new NotSupportedException("Поле " + Layout<T>.Fields[i].Name + " типа " + type + " в " + typeof(T));
            }
        }

        public static T Read<T>(IntPtr ptr) where T : struct
        {
            if (!Layout<T>.HasDateTime)
                return Marshal.PtrToStructure<T>(ptr);
            object boxed = default(T);
            for (int i = 0; i < Layout<T>.Fields.Length; i++)
            {
                var source = ptr + Layout<T>.Offsets[i];
                var field = Layout<T>.Fields[i];
                var type = Layout<T>.Types[i];
                object value;
                if (type == typeof(DateTime))
                    value = DateTime.FromOADate(BitConverter.Int64BitsToDouble(Marshal.ReadInt64(source)));
                else if (type == typeof(bool))
                    value = Marshal.ReadInt32(source) != 0;
                else if (type == typeof(Guid))
                {
                    var bytes = new byte[16];
                    Marshal.Copy(source, bytes, 0, 16);
                    value = new Guid(bytes);
                }
                else if (type == typeof(int))
                    value = Marshal.ReadInt32(source);
                else if (type == typeof(long))
                    value = Marshal.ReadInt64(source);
                else
                    throw new NotSupportedException("Поле " + field.Name + " типа " + type + " в " + typeof(T));
                field.SetValue(boxed, field.FieldType.IsEnum ? Enum.ToObject(field.FieldType, value) : value);
            }
            return (T)boxed;
        }

        /// <summary>
        /// Поля структуры, их смещения в раскладке маршалера и типы (перечисление - его базовый тип).
        /// </summary>
        private static class Layout<T>
        {
            public static readonly FieldInfo[] Fields =
                typeof(T).GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);

            public static readonly int[] Offsets =
                Array.ConvertAll(Fields, f => (int)Marshal.OffsetOf(typeof(T), f.Name));

            public static readonly Type[] Types =
                Array.ConvertAll(Fields, f => f.FieldType.IsEnum ? Enum.GetUnderlyingType(f.FieldType) : f.FieldType);

            public static readonly bool HasDateTime = Array.IndexOf(Types, typeof(DateTime)) >= 0;
        }
    }
}
