using System;
using System.Runtime.InteropServices;
using Gardalor.Analysis;
using Gardalor.Analysis.TrackerNS;
using Gardalor;

#pragma warning disable 1591

/// <summary>
/// P/Invoke declarations for the native tracking library; the native functions are bound by
/// ordinal-like entry names, so each EntryPoint must match the library exactly.
/// </summary>
public unsafe class NativeRcore
{
    //всегда rcore64  
    public const string LibraryName = @"rcore64";

    //первым вызывается эта функция - осуществляется проверка корректности загрузки dll трекинга и соответствия версий
    [DllImport(NativeRcore.LibraryName, CallingConvention = CallingConvention.Cdecl, EntryPoint = "f19")]
    public static extern ChannelErrors InitializeLibrary();
    //Выводит на экран внутренне состояние (для отладки)
    [DllImport(NativeRcore.LibraryName, CallingConvention = CallingConvention.Cdecl, EntryPoint = "f20")]
    public static extern void ReportErrorCode(int handle);
    //Инициализиуем канал, вызовается в начале работы - проверяет корректность настроек работы, 
    //инициализирует память, вызывается только один раз.
    [DllImport(NativeRcore.LibraryName, CallingConvention = CallingConvention.Cdecl, EntryPoint = "f21")]
    public static extern ChannelErrors InitChannel(ref IntPtr handle,
        ref ChannelOptions options);
    //Деинициализиуремрует канал, вызовается в конце работы.
    [DllImport(NativeRcore.LibraryName, CallingConvention = CallingConvention.Cdecl, EntryPoint = "f22")]
    public static extern ChannelErrors ClearChannelHandle(ref IntPtr handle);
    //Устанавливает колбек с фоновыми появившимися объектами.
    [DllImport(NativeRcore.LibraryName, CallingConvention = CallingConvention.Cdecl, EntryPoint = "f23")]
    public static extern ChannelErrors ReadBackParams(ref IntPtr handle,
        ref ChannelBackParams backOpt);
    //Функция установки параметров алгоритма
    [DllImport(NativeRcore.LibraryName, CallingConvention = CallingConvention.Cdecl, EntryPoint = "f24")]
    public static extern ChannelErrors SetChannelParams(ref IntPtr handle,
        ref LibChannelParam param);

    //не используется
    [DllImport(NativeRcore.LibraryName, CallingConvention = CallingConvention.Cdecl, EntryPoint = "f1")]
    public static extern ChannelErrors FetchResult(ref IntPtr handle,
        ref LibResult result);
    //Получаем информацию о количестве групп объектов, это функция используется только от SPA
    [DllImport(NativeRcore.LibraryName, CallingConvention = CallingConvention.Cdecl, EntryPoint = "f2")]
    public static extern void GetGroupsCount(ref IntPtr handle,
        ref GroupsCount cnt);
    //Получаем информацию о конкретной группе объектов
    [DllImport(NativeRcore.LibraryName, CallingConvention = CallingConvention.Cdecl, EntryPoint = "f3")]
    public static extern void GetGroupDescription(ref IntPtr handle,
        ref GroupDescription dsc, int groupInternalIndex);
    //Получаем данные BLOB-а относящегося к группе объекта
    [DllImport(NativeRcore.LibraryName, CallingConvention = CallingConvention.Cdecl, EntryPoint = "f4")]
    public static extern void GetBlob(ref IntPtr handle,
        ref Blob dsc, int groupId, int objectInternalIndex);
    //компонент последнего BLOB-а объекта - область неподвижного объекта
    [DllImport(NativeRcore.LibraryName, CallingConvention = CallingConvention.Cdecl, EntryPoint = "f5")]
    public static extern void GetRawBlob(ref IntPtr handle,
        ref Blob dsc, int groupId, int objectInternalIndex);
    //Возвращает контур группы.
    [DllImport(NativeRcore.LibraryName, CallingConvention = CallingConvention.Cdecl, EntryPoint = "f6")]
    public static extern void GetContourPoint(ref IntPtr id,
        out int x, out int y);
    //Выставляет изображение на обработку
    [DllImport(NativeRcore.LibraryName, CallingConvention = CallingConvention.Cdecl, EntryPoint = "f7")]
    public static extern void SetImageBuffer(ref IntPtr handle,
        void* data, int pitch, int channels);
    //Обновляет фон
    [DllImport(NativeRcore.LibraryName, CallingConvention = CallingConvention.Cdecl, EntryPoint = "f8")]
    public static extern void FreeChannel(ref IntPtr handle);
    //Устанавливает режим обновления фона
    [DllImport(NativeRcore.LibraryName, CallingConvention = CallingConvention.Cdecl, EntryPoint = "f9")]
    public static extern void SetTrackerMode(ref IntPtr handle,
        int mode);
    //Вклыючает и выключает обращение к колбэку фонового появления объекта.
    [DllImport(NativeRcore.LibraryName, CallingConvention = CallingConvention.Cdecl, EntryPoint = "f10")]
    public static extern void SetChannelFlag(ref IntPtr handle,
        int back);
    //Функция устанавливает список объектов, котоыре не пропадают (слипаются) с фоном.
    [DllImport(NativeRcore.LibraryName, CallingConvention = CallingConvention.Cdecl, EntryPoint = "f11")]
    public static extern void SetMaskData(ref IntPtr handle,
        int[] list, int count, int size);
    //Функция устанавливается зону 
    [DllImport(NativeRcore.LibraryName, CallingConvention = CallingConvention.Cdecl, EntryPoint = "f12")]
    public static extern void SetRegionOfInterest(ref IntPtr handle,
        int x, int y, int width, int height);
    /// <summary>
    /// Feeds one frame's detection data to the channel; call it before reading groups for that
    /// frame.
    /// </summary>
    [DllImport(NativeRcore.LibraryName, CallingConvention = CallingConvention.Cdecl, EntryPoint = "f13")]
    public static extern void ProcessDetectionInfo(ref IntPtr ch,
        ref DetectionInfo info);
    //Функция устанавливает информацию о MD
    [DllImport(NativeRcore.LibraryName, CallingConvention = CallingConvention.Cdecl, EntryPoint = "f14")]
    public static extern void SetMotionZoneMap(ref IntPtr ch,
        ref MDZoneInfo info);
    //Обнуляет состояние слоя MD
    [DllImport(NativeRcore.LibraryName, CallingConvention = CallingConvention.Cdecl, EntryPoint = "f15")]
    public static extern void ResetMotionDetection(ref IntPtr ch);
    //Процесс MD
    [DllImport(NativeRcore.LibraryName, CallingConvention = CallingConvention.Cdecl, EntryPoint = "f16")]
    public static extern MDErrorCode GetMotionResult(ref IntPtr ch, 
        ref MDResultInfo info);
    //Обработка  MD зон
    [DllImport(NativeRcore.LibraryName, CallingConvention = CallingConvention.Cdecl, EntryPoint = "f17")]
    public static extern MDErrorCode GetMotionZoneInfo(ref IntPtr ch,
        ref MDZoneDetectionInfo info);
    //Обработка снимков MD объектов
    [DllImport(NativeRcore.LibraryName, CallingConvention = CallingConvention.Cdecl, EntryPoint = "f18")]
    public static extern MDErrorCode GetMotionObjectInfo(ref IntPtr ch,
        ref MDObjectInfo info);
    //service method
    [DllImport(NativeRcore.LibraryName, CallingConvention = CallingConvention.Cdecl, EntryPoint = "f30")]
    public static extern void GetMotionMapData(ref IntPtr ch, 
        byte* xbyteArray, int* size);
}
#pragma warning restore 1591
