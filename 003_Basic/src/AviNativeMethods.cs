using System;
using System.Runtime.InteropServices;

using AviParser = Basic.Parsing.ContentLevel.AviParser;

internal static class AviNativeMethods
{
	/// <summary>
	/// Every entry point uses cdecl, so the managed side must match the native exports exactly.
	/// </summary>
	private const string LibraryName = "McLibav";

	/// <summary>
	/// Call once before any other function of this library.
	/// </summary>
	[DllImport(LibraryName, EntryPoint = "avpInitialize", CallingConvention = CallingConvention.Cdecl)]
	public static extern void Initialize();

	/// <summary>
	/// The file name is marshalled as ANSI, so names outside the system code page may not open.
	/// </summary>
	[DllImport(LibraryName, EntryPoint = "avpOpen", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
    public static extern AviParser.Status Open(string fileName, out IntPtr stream);

	///<summary>Открывает медиаданные в памяти и возвращает дескриптор открытого потока. Дескриптор будет использован другими функциями библиотеки для работы с потоком.</summary>
	///<param name="buffer">Указатель на область памяти, содержащую данные.</param>
	///<param name="bufferSize">Размер потока.</param>
	///<param name="stream">Дескриптор открытого потока. Если метод вернул не ноль, значение аргумента приравнивается к null.</param>
	[DllImport(LibraryName, EntryPoint = "avpOpenMemory", CallingConvention = CallingConvention.Cdecl)]
	public static extern AviParser.Status OpenMemory(IntPtr buffer, int bufferSize, out IntPtr stream);

	///<summary>Закрывает открытый ранее файл.</summary>
	///<param name="stream">Дескриптор открытого для чтения файла.</param>
	[DllImport(LibraryName, EntryPoint = "avpClose", CallingConvention = CallingConvention.Cdecl)]
	public static extern AviParser.Status Close(IntPtr stream);

	/// <summary>
	/// Fills frame count and duration for a stream opened by Open or OpenMemory.
	/// </summary>
	[DllImport(LibraryName, EntryPoint = "avpGetFileInfo", CallingConvention = CallingConvention.Cdecl)]
	public static extern AviParser.Status GetFileInfo(IntPtr stream, out AviFileInfo info);

	///<summary>Переходит на ближайший ключевой кадр.</summary>
	///<param name="stream">Дескриптор открытого для чтения файла.</param>
	///<param name="position">Время с момента начала файла (в секундах), на которое нужно перейти. Сдвиг произойдёт на ближайший следующий ключевой кадр.</param>
	[DllImport(LibraryName, EntryPoint = "avpSeekNearestKeyframe", CallingConvention = CallingConvention.Cdecl)]
	public static extern AviParser.Status SeekNearestKeyframe(IntPtr stream, double position);

	///<summary>Читает следующий видеокадр.</summary>
	///<param name="stream">Дескриптор открытого для чтения файла.</param>
	///<param name="buffer">Указатель, в который будет помещён адрес буфера с видеокадром.</param>
	///<param name="bufferSize">Целое, в которое будет помещён размер буфера с видеокадром.</param>
	///<param name="time">Вещественное число, в которое будет помещено время (в секундах) видеокадра, отсчитывая время с начала файла.</param>
	[DllImport(LibraryName, EntryPoint = "avpReadNextVideoFrame", CallingConvention = CallingConvention.Cdecl)]
	public static extern AviParser.Status ReadNextVideoFrame(IntPtr stream, out IntPtr buffer, out int bufferSize, out double time);
}
