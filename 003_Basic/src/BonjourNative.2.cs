using System;
using System.Runtime.InteropServices;

/// <summary>
/// Обертка для доступа из C#-кода к функциям библиотеки BonjourLib, 
/// обеспечивающим поиск устройств в локальной сети 
/// с помощью протокола zero-configuration networking.
/// </summary>
// ReSharper disable once CheckNamespace
internal static class BonjourNative
{
    /// <summary>
    /// The exported functions use cdecl, but the callback uses stdcall, and its strings arrive as
    /// ANSI. Native code keeps only a function pointer, so the managed delegate passed to
    /// CreateBrowser must stay referenced until DestroyBrowser, or the garbage collector may free
    /// it while callbacks still arrive. The bool results marshal as a 4-byte BOOL.
    /// </summary>
    private const string LibraryName = "BonjourLib";

    /// <summary>
    /// Создает объект, выполняющий обнаружение сервисов
    /// </summary>
    /// <param name="callback">Функция обратного вызова для обработки найденых сервисов</param>
    /// <returns>Опаковый указатель</returns>
    [DllImport(LibraryName, EntryPoint = "CreateBrowser", CallingConvention = CallingConvention.Cdecl)]
    public static extern IntPtr CreateBrowser(ServiceRegisterCallback callback);

    /// <summary>
    /// Запускает процесс обнаружения сервисов
    /// </summary>
    /// <param name="aHandle">Указатель, получаемый из <see cref="CreateBrowser"/></param>
    /// <returns>1, если происходит обработка событий, или 0 в случае ошибки</returns>
    [DllImport(LibraryName, EntryPoint = "StartBrowser", CallingConvention = CallingConvention.Cdecl)]
    public static extern bool StartBrowser(IntPtr aHandle);

    /// <summary>
    /// Останавливает процесс обнаружения сервисов
    /// </summary>
    /// <param name="aHandle">Указатель, получаемый из <see cref="CreateBrowser"/></param> 
    /// <returns>1 в случае успешного завершения</returns>
    [DllImport(LibraryName, EntryPoint = "StopBrowser", CallingConvention = CallingConvention.Cdecl)]
    public static extern bool StopBrowser(IntPtr aHandle);

    /// <summary>
    /// Уничтожает объект, выполняющий обнаружение сервисов
    /// </summary>
    /// <param name="aHandle">Указатель, получаемый из <see cref="CreateBrowser"/></param>
    /// <returns>1 в случае успешного завершения</returns>
    [DllImport(LibraryName, EntryPoint = "DestroyBrowser", CallingConvention = CallingConvention.Cdecl)]
    public static extern int DestroyBrowser(IntPtr aHandle);

    /// <summary>
    /// Делегат для обработки обнаруженных устройств
    /// </summary>
    /// <param name="ipAddr">IP-адрес, присвоенный устройству</param>
    /// <param name="fullServiceName">Сетевое имя сервиса</param>
    /// <param name="txtRecord">Массив дополнительных данных, возвращаемый сервисом</param>
    [UnmanagedFunctionPointer(CallingConvention.StdCall, CharSet = CharSet.Ansi)]
    public delegate void ServiceRegisterCallback(
        [MarshalAs(UnmanagedType.LPStr)]string ipAddr,
        [MarshalAs(UnmanagedType.LPStr)]string fullServiceName,
        [MarshalAs(UnmanagedType.LPStr)]string txtRecord);
}
