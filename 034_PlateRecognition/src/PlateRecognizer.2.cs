/*
 * Wraps a native plate-recognition handle reached through NativeMethods. Open picks native modules
 * from the available features and the requested countries, and loads them in a fixed order:
 * general ones, one channel module, then templates. It then adds the module directory to PATH,
 * creates the recognizer and passes it the country template string, logging any failure and
 * returning false instead of throwing. After a successful Open, the setters configure the handle
 * and Recognize runs a frame and copies the native plate array into managed RecognizedPlate
 * objects. Dispose or the finalizer destroys the handle and unloads the loaded modules in reverse
 * order, at most once.
 */
using PlateRecognition.Common;
using PlateRecognition.Common.Settings.Calvara;
using PlateRecognition.Common.Settings.Calvara.Feature;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;

/// <summary>Plate recognizer.</summary>
public class PlateRecognizer : IDisposable
{
    /// <summary>Recognizer object.</summary>
    private IntPtr _recognizer;

    /// <summary>Is plugin load.</summary>
    private bool _isModulesLoaded;

    /// <summary>Is object load.</summary>
    private bool _isObjectLoaded;

    /// <summary>Loaded module names.</summary>
    private string[] _loadedModules;

    /// <summary>Flag: Has Dispose already been called?</summary>
    private bool _disposed = false;

    /// <summary><see cref="_isModulesLoaded"/>.</summary>
    public bool IsModulesLoaded
    {
        get
        {
            return _isModulesLoaded;
        }
    }

    /// <summary>
    /// True when CreateRecognizer returned a non-zero handle; LoadModules sets the handle back to
    /// zero at the start of every Open.
    /// </summary>
    public bool IsHandleValid
    {
        get { return _recognizer != IntPtr.Zero; }
    }

    /// <summary>
    /// Runs only if Dispose was not called, since Dispose suppresses finalization; it goes through
    /// the same cleanup with disposing set to false.
    /// </summary>
    ~PlateRecognizer()
    {
        Dispose2(false);
    }

    /// <inheritdoc cref="IDisposable.Dispose" />
    public void Dispose()
    {
        Dispose2(true);
        // Cleanup has already run, so finalization is suppressed to keep the finalizer from
        // calling Dispose2 a second time.
        GC.SuppressFinalize(this);
    }

    /// <summary>Dispose resources.</summary>
    protected virtual void Dispose2(bool disposing)
    {
        // _disposed makes cleanup run at most once, whether it is reached from Dispose or from the
        // finalizer; it is set even when destroy or unload fails, so a failed cleanup is not
        // retried.
        if (!_disposed)
        {
            // There is nothing to release when neither a handle nor a module list exists, for
            // example when Open was never called.
            if (_recognizer != IntPtr.Zero || _loadedModules != null)
            {
                try
                {
                    // With no handle (CreateRecognizer failed or was never reached), modules are
                    // unloaded directly. With a handle, modules are unloaded only after
                    // DestroyRecognizer returns true; otherwise they stay loaded and only the
                    // failure is logged.
                    if (_recognizer == IntPtr.Zero || NativeMethods.DestroyRecognizer(_recognizer))
                    {
                        PlateRecognitionCommon.Logger.LogDebug("Object recognizer close successful.");
                        // Walks backwards so modules unload in the reverse of their load order:
                        // templates, then the channel module, then the general ones.
                        for (int index = _loadedModules.Length - 1; index >= 0; index--)
                        {
                            // Slots after a failed load stay null, not empty; null and empty
                            // slots are skipped.
                            if (!string.IsNullOrEmpty(_loadedModules[index]))
                            {
                                PlateRecognitionCommon.Logger.LogDebug(
                                    NativeMethods.UnloadModule(_loadedModules[index])
                                        ? $"Module unload successful. Module name: {_loadedModules[index]}"
                                        : $"Warning: Module unload not successful!!! Module name: {_loadedModules[index]}");
                            }
                        }
                    }
                    else
                    {
                        PlateRecognitionCommon.Logger.LogDebug("Object recognizer close not successful!!!");
                    }
                }
                catch (Exception ex)
                {
                    // Any exception from the native calls or from logging is logged under the
                    // label "Finalize" and swallowed, so cleanup does not throw.
                    PlateRecognitionCommon.Logger.LogException(ex, "Finalize");
                }
            }

            _disposed = true;
        }
    }

    /// <summary>
    /// Sets _isModulesLoaded to true only if every selected module file existed and loaded. Any
    /// failure is logged and swallowed rather than thrown, and Open checks IsModulesLoaded
    /// afterwards.
    /// </summary>
    private void LoadModules(List<AutoVPRSPlugin.AutoVPRSCountry> countries)
    {
        try
        {
            // Инициализировать переменные.
            _isModulesLoaded = false;
            _isObjectLoaded = false;
            // Reset before loading so a failed load leaves IsHandleValid false and Dispose2 only
            // unloads the modules already loaded.
            _recognizer = IntPtr.Zero;

            // Получить каталог модулей 1CALVARA.
            string directory = HaspKeyLoader.GetModulesDirectory();

            var features = AutoVPRSPlugin.Core.Settings.PluginFeaturesSdk.GetAvailableFeatures();
            List<string> generalModules = new List<string>();
            List<string> templateModules = new List<string>();
            List<string> channelModules = new List<string>();
            // SplitSubFeatures takes channels before templates, and MergeModuleNames writes
            // general, channel, then template names, which fixes the load order. Example: general
            // A and B, channel C and template D give modules [A, B, C, D].
            SplitSubFeatures(SelectSubFeatures(countries, features), generalModules, channelModules, templateModules);
            // Sized to the exact total of the three lists, so the bounds checks in
            // MergeModuleNames never drop a name.
            string[] modules = new string[generalModules.Count + templateModules.Count + channelModules.Count];
            MergeModuleNames(generalModules, modules, channelModules, templateModules);
            // Same length as modules; each slot is filled only after its module loads, which lets
            // Dispose2 tell loaded modules from ones never reached.
            _loadedModules = new string[modules.Length];
            // Must run before the load loop below; each Open call appends the directory to PATH
            // again.
            AddToPath(directory);

            // Загрузить модули.
            for (int index = 0; index < modules.Length; index++)
            {
                // The full path is the directory and the name joined with nothing between, so the
                // directory from GetModulesDirectory has to end with a path separator. A missing
                // file or a false LoadModule throws, which stops the loop, so later modules are
                // neither loaded nor recorded.
                if (File.Exists(directory + modules[index]))
                {
                    PlateRecognitionCommon.Logger.LogInfo("Load: " + directory + " " + modules[index]);
                    if (!NativeMethods.LoadModule(directory + modules[index], directory))
                    {
                        throw new Exception("Fail can not load module: " + directory + modules[index]);
                    }
                }
                else
                {
                    throw new Exception("Fail module not Exist: " + directory + modules[index]);
                }

                _loadedModules[index] = modules[index];
            }

            // Плагин загружен.
            _isModulesLoaded = true;
        }
        catch (Exception ex)
        {
            _isModulesLoaded = false;
            PlateRecognitionCommon.Logger.LogError(ex.ToString());
        }
    }

    /// <summary>
    /// Changes PATH for the current process only, appending ";directory;" after the old value and
    /// logging PATH before and after the change; repeated calls append the directory again.
    /// </summary>
    private static void AddToPath(string directory)
    {
        string path = Environment.GetEnvironmentVariable("PATH");
        PlateRecognitionCommon.Logger.LogInfo(string.Format("Enviroment PATH:{0}", path));

        // путь в dll нельзя задать абсолютный путь DLLpath поэтому добавляем его в PATH
        Environment.SetEnvironmentVariable("PATH", path + string.Format(";{0};", directory));
        path = Environment.GetEnvironmentVariable("PATH");
        PlateRecognitionCommon.Logger.LogInfo(string.Format("Enviroment PATH:{0}", path));
    }

    /// <summary>
    /// Copies the three lists into modules back to back, skipping any name past the array's end;
    /// index keeps counting across the lists, so each list starts where the previous one ended.
    /// </summary>
    private static void MergeModuleNames(List<string> generalModules, string[] modules, List<string> channelModules, List<string> templateModules)
    {
        int index = 0;
        foreach (string general in generalModules)
        {
            if (index < modules.Length)
            {
                modules[index] = general;
            }

            index++;
        }

        foreach (string channel in channelModules)
        {
            if (index < modules.Length)
            {
                modules[index] = channel;
            }

            index++;
        }

        foreach (string template in templateModules)
        {
            if (index < modules.Length)
            {
                modules[index] = template;
            }

            index++;
        }
    }

    /// <summary>
    /// Sorts sub-features by exact, case-sensitive SubType. "general" and "templates" keep every
    /// name, "channels" keeps only the first and logs an error for each further one, and any other
    /// SubType is dropped.
    /// </summary>
    private static void SplitSubFeatures(List<AutoVPRSPlugin.Core.Settings.SubFeature> subFeatures, List<string> generalModules, List<string> channelModules, List<string> templateModules)
    {
        foreach (var subFeature in subFeatures)
        {
            if (subFeature.SubType == "general")
            {
                generalModules.Add(subFeature.Name);
            }
            else if (subFeature.SubType == "channels")
            {
                if (channelModules.Count == 0)
                {
                    channelModules.Add(subFeature.Name);
                }
                else
                {
                    PlateRecognitionCommon.Logger.LogError("Error: More one chanels types Hasp in system");
                }
            }
            else if (subFeature.SubType == "templates")
            {
                templateModules.Add(subFeature.Name);
            }
        }
    }

    /// <summary>
    /// Every non-template sub-feature of every feature is selected. A "templates" sub-feature is
    /// selected only when some requested country's FeatureId, converted to a string, equals its
    /// parent feature's Id. Example: a country whose FeatureId prints as "5" pulls in the templates
    /// of the feature with Id "5"; with no countries, no templates are selected.
    /// </summary>
    private static List<AutoVPRSPlugin.Core.Settings.SubFeature> SelectSubFeatures(List<AutoVPRSPlugin.AutoVPRSCountry> countries, List<AutoVPRSPlugin.Core.Settings.Feature> features)
    {
        List<AutoVPRSPlugin.Core.Settings.SubFeature> result = new List<AutoVPRSPlugin.Core.Settings.SubFeature>();
        string message = "Dlls for loading: ";

        foreach (AutoVPRSPlugin.Core.Settings.Feature feature in features)
        {
            foreach (AutoVPRSPlugin.Core.Settings.SubFeature subFeature in feature.SubFeatures)
            {
                if (subFeature.SubType != "templates")
                {
                    result.Add(subFeature);
                    message = message + subFeature.Name + " ";
                }
                else if (countries.Any(autoVPRSCountry => autoVPRSCountry.FeatureId.ToString() == feature.Id))
                {
                    result.Add(subFeature);
                    message = message + subFeature.Name + " ";
                }
            }
        }

        PlateRecognitionCommon.Logger.LogInfo(message);

        return result;
    }

    /// <summary>Create recognizer object.</summary>
    /// <param name="serialNumber">Serial number hasp key.</param>
    /// <param name="vendorCode">Vendor code hasp key.</param>
    /// <param name="countries">Loading countries.</param>
    /// <returns>Object load.</returns>
    public bool Open(uint serialNumber, uint vendorCode, List<AutoVPRSPlugin.AutoVPRSCountry> countries)
    {
        // The order matters: modules must load before CreateRecognizer, and countries are set on
        // the new handle last. A failure at any step is logged and makes Open return false.
        try
        {
            // Загрузить модули.
            LoadModules(countries);

            // Выполнить, если модули загружены.
            if (!this.IsModulesLoaded)
            {
                throw new Exception("Fail can't open plate recognizer: Modules not loaded");
            }

            // Создать объект и задать начальные настройки.
            _recognizer = NativeMethods.CreateRecognizer(serialNumber, vendorCode);
            // A zero handle means creation failed; the modules stay loaded and are released later
            // by Dispose2.
            if (_recognizer == IntPtr.Zero)
            {
                throw new Exception("Fail can't open plate recognizer.");
            }

            // Загрузить страны.
            LoadCountries(countries);

            // Установить флаг прогрузки объекта.
            _isObjectLoaded = true;
        }
        catch (Exception ex)
        {
            _isObjectLoaded = false;
            PlateRecognitionCommon.Logger.LogError(ex.ToString());
        }

        // True only if the latest Open got through every step.
        return _isObjectLoaded;
    }

    private void LoadCountries(List<AutoVPRSPlugin.AutoVPRSCountry> countries)
    {
        // Joins each country's GetLoadedStr, each followed by a space. For example, two countries
        // giving "X" and "Y" produce "X Y "; an empty list gives an empty string.
        string loaded = countries.Aggregate("", (current, autoVPRSCountry) => current + autoVPRSCountry.GetLoadedStr() + " ");
        // The string is copied to unmanaged ANSI memory for the native call and freed as soon as
        // the call returns.
        IntPtr buffer = Marshal.StringToHGlobalAnsi(loaded);
        NativeMethods.SetCountryTemplateEx(this._recognizer, buffer);
        Marshal.FreeHGlobal(buffer);

        PlateRecognitionCommon.Logger.LogInfo("Loaded countries: " + loaded);
    }

    /// <summary>
    /// Copies count structures laid out back to back from pointer into new managed objects,
    /// stepping by the marshaled size of RecognizedPlate. The copies do not depend on the native
    /// memory, so Recognize can free it afterwards.
    /// </summary>
    private static RecognizedPlate[] ReadPlates(IntPtr pointer, int count)
    {
        RecognizedPlate[] plates = new RecognizedPlate[count];
        for (int index = 0; index < count; index++)
        {
            RecognizedPlate plate =
                (RecognizedPlate)Marshal.PtrToStructure(pointer, typeof(RecognizedPlate));
            plates[index] = plate;
            pointer = IntPtr.Add(pointer, Marshal.SizeOf(typeof(RecognizedPlate)));
        }

        return plates;
    }

    private void ProcessFrame(VideoFrame frame, ref int plateCount, uint quality, ref IntPtr plates, bool isFullSize)
    {
        int result;

        // Вычислить таймштамп в мкс.
        long timestamp = (long)Math.Round(frame.Timestamp.Ticks / 10d, 10);

        // In full-size mode no pixel buffer is passed (IntPtr.Zero). Otherwise frame.Pixels is
        // pinned so the GC cannot move it while native code reads it, and it is unpinned as soon
        // as ProcessX returns.
        if (isFullSize)
        {
            result = NativeMethods.ProcessX(_recognizer, IntPtr.Zero, frame.Width, frame.Height, 8, timestamp, quality, ref plates, ref plateCount);
            // A negative result is only logged; plateCount and plates keep whatever ProcessX left
            // in them, and Recognize still reads them.
            if (result < 0)
            {
                PlateRecognitionCommon.Logger.LogError($"2_CALVARA module fail.{result}");
            }
        }
        else
        {
            GCHandle handle = GCHandle.Alloc(frame.Pixels, GCHandleType.Pinned);
            IntPtr pixels = handle.AddrOfPinnedObject();
            result = NativeMethods.ProcessX(_recognizer, pixels, frame.Width, frame.Height, 8, timestamp, quality, ref plates, ref plateCount);
            handle.Free();
            if (result < 0)
            {
                PlateRecognitionCommon.Logger.LogError($"1_CALVARA module fail.{result}");
            }
        }
    }

    /// <summary>Analyze image.</summary>
    /// <param name="frame">Image.</param>
    /// <param name="quality">Jpeg quality.</param>
    /// <param name="isFullSize">Image is full size.</param>
    /// <returns>Recognized plates.</returns>
    public RecognizedPlate[] Recognize(VideoFrame frame, uint quality, bool isFullSize)
    {
        // Stays an empty array when no plates were reported.
        RecognizedPlate[] result = new RecognizedPlate[0];

        // Выполнить анализ.
        int plateCount = 0;
        IntPtr plates = IntPtr.Zero;
        ProcessFrame(frame, ref plateCount, quality, ref plates, isFullSize);

        // Прочитать результаты анализа в массив.
        if (plateCount > 0)
        {
            // The native plate array is freed only when plateCount is positive, and only after it
            // has been copied; with zero plates FreePlateX is not called.
            result = ReadPlates(plates, plateCount);
            NativeMethods.FreePlateX(ref plates, plateCount);
        }

        return result;
    }

    /// <summary>Set ignore regions to recognizer module.</summary>
    /// <param name="zones">Regions.</param>
    /// <returns>Analyze successful.</returns>
    public bool SetZones(NativeBox[] zones)
    {
        // Packs the zones contiguously into one unmanaged block of count times the marshaled
        // NativeBox size, passes the count and the block, then frees the block. An empty array
        // passes a count of zero.
        IntPtr buffer = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(NativeBox)) * zones.Length);
        IntPtr current = buffer;
        foreach (NativeBox zone in zones)
        {
            Marshal.StructureToPtr(zone, current, true);
            current = IntPtr.Add(current, Marshal.SizeOf(typeof(NativeBox)));
        }

        bool success = NativeMethods.SetAnalisedZones(_recognizer, zones.Length, buffer);
        Marshal.FreeHGlobal(buffer);
        return success;
    }

    /// <summary>Set recognizer channel settings.</summary>
    /// <param name="channel">Channel settings.</param>
    /// <param name="width">Video channel width.</param>
    /// <param name="height">Video channel height.</param>
    /// <returns>Successful.</returns>
    public bool SetPlateSizes(AutoVPRSPlugin.ChannelSettings channel, int width, int height)
    {
        // Both limits are fractions of width; height is not used. The minimum is capped at 0.3 of
        // width and then raised to at least 20, and the maximum is capped at 0.3 of width.
        // Example: width 1920, PlateMinSize 0.01 and PlateMaxSize 0.5 give 19, raised to 20, and
        // 576.
        bool result = true;

        // Получить минимальный размер.
        int minSize;
        if (channel.PlateMinSize <= 0.3)
        {
            // Rounding to one decimal still leaves a fraction, which the int cast truncates.
            // Example: 0.0123 × 1000 = 12.3 becomes 12.
            minSize = (int)Math.Round(channel.PlateMinSize * width, 1);
        }
        else
        {
            minSize = (int)Math.Round(0.3 * width, 1);
        }

        // Получить максимальный размер.
        int maxSize;
        if (channel.PlateMaxSize > 0.3)
        {
            maxSize = (int)Math.Round(0.3 * width, 1);
        }
        else
        {
            maxSize = (int)Math.Round(channel.PlateMaxSize * width, 1);
        }

        if (minSize < 20)
        {
            minSize = 20;
        }

        // Установить плагину минимальный размер.
        if (!NativeMethods.SetPlateSizeMin(_recognizer, minSize))
        {
            result = false;
        }

        // Установить плагину максимальный размер.
        if (!NativeMethods.SetPlateSizeMax(_recognizer, maxSize))
        {
            result = false;
        }

        return result;
    }

    /// <summary>Set scaling factor.</summary>
    /// <param name="factor">Scaling factor.</param>
    /// <returns>Sucessful.</returns>
    public bool SetScaleFactor(double factor)
    {
        // Applies the same factor to both axes. ApplyChannelSettings resets both axes to 1, so
        // call this after it.
        return NativeMethods.SetScaleFactor(_recognizer, factor, factor);
    }

    /// <summary>Set recognizer channel settings.</summary>
    /// <param name="channel">Channel settings.</param>
    /// <returns>Successful.</returns>
    public bool ApplyChannelSettings(AutoVPRSPlugin.ChannelSettings channel)
    {
        // Установить плагину логирование.
        if (!NativeMethods.SetDebugLogging(_recognizer, channel.ModuleEnableDebugLog))
        {
            // The setters run in a fixed order, and the method returns false at the first one that
            // fails, so the settings after it are not applied.
            PlateRecognitionCommon.Logger.LogError("ERROR SetPlateInverseAnalise");
            return false;
        }

        // Установить плагину угол анализа.
        if (!NativeMethods.SetPlateExtraAngleAnalise(_recognizer, channel.PlateExtraAngleAnalise))
        {
            PlateRecognitionCommon.Logger.LogError("ERROR SetPlateExtraAngleAnalise");
            return false;
        }

        // Установить вероятность.
        if (!NativeMethods.SetPlateProbabilityMin(_recognizer, channel.PlateProbabilityMin))
        {
            PlateRecognitionCommon.Logger.LogError("ERROR SetPlateProbabilityMin");
            return false;
        }

        // Установить количество максимальных звезд.
        if (!NativeMethods.SetPlateStarMax(_recognizer, channel.PlateStarMax))
        {
            PlateRecognitionCommon.Logger.LogError("ERROR SetPlateStarMax");
            return false;
        }

        // Установить количество выводимых записей в динамическом выводе
        if (!NativeMethods.SetDynamicOutputFrameCount(_recognizer, channel.DynamicOutputFrameCount))
        {
            PlateRecognitionCommon.Logger.LogError("ERROR SetDynamicOutputFrameCount");
            return false;
        }

        // Установить таймаут вывода
        if (!NativeMethods.SetDynamicOutputTimeOut(_recognizer, channel.DynamicOutputTimeout))
        {
            PlateRecognitionCommon.Logger.LogError("ERROR SetDynamicOutputTimeOut");
            return false;
        }

        // Установить задержку выводимых записей с одинакавым номером, без обращения к ним
        if (!NativeMethods.SetDynamicDurationWithoutAccess(_recognizer, channel.DynamicDurationWithoutAccess))
        {
            PlateRecognitionCommon.Logger.LogError("ERROR SetDynamicDurationWithoutAccess");
            return false;
        }

        // Установить время, записей которые могут быть объеденены
        if (!NativeMethods.SetDynamicComparableTimeMax(_recognizer, channel.DynamicComparableTimeMax))
        {
            PlateRecognitionCommon.Logger.LogError("ERROR SetDynamicComparableTimeMax");
            return false;
        }

        // Минимальное количество символов, совпадающих для объединения
        if (!NativeMethods.SetDynamicComparableSymbolsMin(_recognizer, channel.DynamicComparableSymbolsMin))
        {
            PlateRecognitionCommon.Logger.LogError("ERROR SetDynamicComparableSymbolsMin");
            return false;
        }

        // Установить коэффициент масштабирования кадра.
        if (!NativeMethods.SetScaleFactor(_recognizer, 1, 1))
        {
            // The last step resets scaling to 1 on both axes, which undoes any earlier
            // SetScaleFactor call.
            PlateRecognitionCommon.Logger.LogError("ERROR SetScaleFactor");
            return false;
        }

        // Reached only when every setter returned true.
        return true;
    }
}
