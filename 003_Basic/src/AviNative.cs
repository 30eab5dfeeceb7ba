/*
 * Declares P/Invoke entry points into one native library for opening a video source from a file or
 * a memory buffer, reading its file info, seeking to a keyframe and reading video frames one at a
 * time. The handle returned through avpOpen or avpOpenMemory is passed to avpClose,
 * avpGetFileInfo, avpSeekNearestKeyframe and avpReadNextVideoFrame. Every import except
 * avpInitialize reports its outcome as an AviParser.Status.
 */
using System;
using System.Runtime.InteropServices;
using Basic.Parsing.ContentLevel;

internal static class AviNative {
	/// <summary>
	/// The library is located by the platform loader on the first call to any of these imports, and
	/// all of them share this name.
	/// </summary>
	private const string DllName = "McLibav";

	/// <summary>
	/// avpInitialize returns void, so it cannot report failure through a status.
	/// </summary>
	[DllImport(DllName, EntryPoint = "avpInitialize", CallingConvention = CallingConvention.Cdecl)]
	public static extern void avpInitialize();

	//открываем файл
	[DllImport(DllName, EntryPoint = "avpOpen", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
	public static extern AviParser.Status avpOpen(string filename, out IntPtr avpFile);

	//открываем память
	[DllImport(DllName, EntryPoint = "avpOpenMemory", CallingConvention = CallingConvention.Cdecl)]
	public static extern AviParser.Status avpOpenMemory(IntPtr buffer, Int32 maxLength, out IntPtr avpFile);

	//закрываем
	[DllImport(DllName, EntryPoint = "avpClose", CallingConvention = CallingConvention.Cdecl)]
	public static extern AviParser.Status avpClose(IntPtr avpFile);

	//получить информацию о файле
	[DllImport(DllName, EntryPoint = "avpGetFileInfo", CallingConvention = CallingConvention.Cdecl)]
	public static extern AviParser.Status avpGetFileInfo(IntPtr avpFile, out AviFileInfo fileInfo);

	//перемещаемся к следующему keyframe
	[DllImport(DllName, EntryPoint = "avpSeekNearestKeyframe", CallingConvention = CallingConvention.Cdecl)]
	public static extern AviParser.Status avpSeekNearestKeyframe(IntPtr avpFile, double seekTimeMs);

	//извлекаем следующий пакет
	[DllImport(DllName, EntryPoint = "avpReadNextVideoFrame", CallingConvention = CallingConvention.Cdecl)]
	public static extern AviParser.Status avpReadNextVideoFrame(IntPtr avpFile, out IntPtr frame, out Int32 frameSizeInBytes,
	                                                            out double localDtsInMs);
}
