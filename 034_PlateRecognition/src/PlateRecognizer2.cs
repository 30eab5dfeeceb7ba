/*
 * Wraps a native plate recognizer and manages its lifetime: it loads native modules, creates the
 * recognizer, configures it, runs it on frames and releases it again. OpenRecognizer drives setup
 * through LoadModule, which picks module files from the feature list and the requested countries,
 * prepares PATH and protection-file links, then loads each file in order. Only after every module
 * has loaded is the native recognizer created and given its country templates. RecognizeFrame and
 * the Set/Apply methods all act on the single native pointer, so they need a successful
 * OpenRecognizer first. Dispose or the finalizer destroys the recognizer and unloads the modules
 * in reverse order, once.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using AutoVPRSPlugin;
using PlateRecognition;
using PlateRecognition.Common;
using PlateRecognition.Common.Settings.Vit.Feature;
using PlateRecognition.Server.Calvara.Features.FeatureXml;

public class PlateRecognizer2 : IDisposable
{
    /// <summary>
    /// указатель на распознователь в неуправляемой памяти
    /// </summary>
    private IntPtr _vitRecognizer;
    /// <summary>
    /// Set to true only after every selected module file has loaded; OpenRecognizer refuses to
    /// create the native recognizer while it is false.
    /// </summary>
    private bool _isMethodsLoaded;

    /// <summary>
    /// True only after the native recognizer was created and its country templates were set in
    /// OpenRecognizer.
    /// </summary>
    private bool _isVITRecognizerInited;

    /// <summary>
    /// Names of successfully loaded modules, in load order, kept so Dispose2 can unload them in
    /// reverse. A slot stays unset if loading stopped before reaching it.
    /// </summary>
    private string[] _moduleFilenames;

    /// <summary>
    /// Makes Dispose2 run its cleanup at most once, whether it is reached through Dispose or the
    /// finalizer.
    /// </summary>
    private bool _isClosed;

    public bool ModulesLoaded
    {
        get
        {
            return this._isMethodsLoaded;
        }
    }

    public bool IsOpened
    {
        get
        {
            return this._vitRecognizer != IntPtr.Zero;
        }
    }

    /// <summary>
    /// функция деинициализации модуля VIT
    /// </summary>
    ~PlateRecognizer2()
    {
        try
        {
            // Exceptions are caught here because an exception escaping a finalizer would end the
            // process.
            this.Dispose2(false);
        }
        catch (Exception ex)
        {
            PlateRecognitionCommon.Logger.LogException(ex, "~HelpInvokeSafe");
        }
    }

    public void Dispose()
    {
        // Releases native resources now, and suppresses finalization so Dispose2 is not run a
        // second time from the finalizer thread.
        this.Dispose2(true);
        GC.SuppressFinalize(this);
    }

    protected virtual void Dispose2(bool disposing)
    {
        // A repeated call does nothing, even when the earlier destroy attempt failed.
        if (this._isClosed)
            return;

        if (this._vitRecognizer != IntPtr.Zero)
        {
            try
            {
                // Modules are unloaded only when the recognizer itself was destroyed successfully;
                // otherwise they stay loaded.
                if (RecognizerNative.DestroyRecognizer(this._vitRecognizer))
                {
                    PlateRecognitionCommon.Logger.LogDebug("Object recognizer close successful.");
                    // Unloads in reverse load order, so modules loaded later (such as template
                    // modules) are removed before the ones loaded before them.
                    for (int moduleFileNameNumber = this._moduleFilenames.Length - 1; moduleFileNameNumber >= 0; moduleFileNameNumber--)
                    {
                        if (this._moduleFilenames[moduleFileNameNumber] != string.Empty)
                        {
                            PlateRecognitionCommon.Logger.LogDebug(RecognizerNative.McUnLoadModule(this._moduleFilenames[moduleFileNameNumber])
                                ? $"Module unload successful. Module name: {this._moduleFilenames[moduleFileNameNumber]}"
                                : $"Warning: Module unload not successful!!! Module name: {this._moduleFilenames[moduleFileNameNumber]}");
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
                PlateRecognitionCommon.Logger.LogException(ex, "Finalize");
            }
        }

        // Set even when destroy failed or threw, so cleanup is never retried.
        this._isClosed = true;
    }

    /// <summary>
    /// Инициализация модулей
    /// </summary>
    /// <param name="countriesForLoading">Страны для загрзки</param>
    private void LoadModule(List<AutoVPRSCountry> countriesForLoading)
    {
        // Any failure (missing file, failed native load, errors from helpers) is caught below and
        // leaves _isMethodsLoaded false instead of propagating to OpenRecognizer.
        try
        {
            // Необходимо проинициализировать переменные
            this._isMethodsLoaded = false;
            this._isVITRecognizerInited = false;
            // Resetting the pointer here means a recognizer from an earlier open is no longer
            // referenced by this instance once loading starts again.
            this._vitRecognizer = IntPtr.Zero;

            // The module folder depends on the vendor of the detected key. Because file names are
            // appended to it directly, this path has to end with a directory separator.
            String modulesFolderPath = SpecialPaths.GetModuleFolder(HaspKeySelector.GetHaspKeyInfo().Vendor);

            //Добавляем папку с модулями в путь поиска
            AddModulesDirToProcessPath(SpecialPaths.ModulesFolderPath);

            // for protections
            SyncProtectionModuleFilesFromAllFoldersToCurrentFolder(modulesFolderPath);

            List<VitXmlFeature> xmlFeatures = FeatureCollector.CollectSerieFeatures();

            List<string> selectedVitModules = new List<string>();
            List<string> requaredCountryDlls = new List<string>();
            List<string> protectionCountryDlls = new List<string>(); //Вызывается отдельно (загружается тоже раньше остальных)

            // Keeps the features that apply to the requested countries, then sorts their module
            // names into general modules, the channels protection module and country template
            // modules.
            GetCountrySelectedVitModules(VitXmlFeature(countriesForLoading, xmlFeatures), selectedVitModules, protectionCountryDlls, requaredCountryDlls);

            // Sized to the exact total of the three lists, so AddItemsToModuleFilenames never hits
            // its bounds check.
            string[] moduleFilenames = new string[selectedVitModules.Count + requaredCountryDlls.Count + protectionCountryDlls.Count];
            AddItemsToModuleFilenames(selectedVitModules, moduleFilenames, protectionCountryDlls, requaredCountryDlls);
            this._moduleFilenames = new string[moduleFilenames.Length];
            // Loads strictly in array order: general modules first, then the protection module,
            // then country templates. The first missing or failing file throws, and nothing after
            // it is loaded.
            for (int moduleFileNameNumber = 0; moduleFileNameNumber < moduleFilenames.Length; moduleFileNameNumber++)
            {
                if (File.Exists(modulesFolderPath + moduleFilenames[moduleFileNameNumber])) // Проверяем на существование файла в папке
                {
                    PlateRecognitionCommon.Logger.LogInfo("Load: " + modulesFolderPath + " " + moduleFilenames[moduleFileNameNumber]);

                    if (!RecognizerNative.McLoadModule(modulesFolderPath + moduleFilenames[moduleFileNameNumber], modulesFolderPath))
                    {
                        throw new CarException("Fail can not load module: " + modulesFolderPath + moduleFilenames[moduleFileNameNumber]);
                    }
                }
                else
                {
                    throw new CarException("Fail module not Exist: " + modulesFolderPath + moduleFilenames[moduleFileNameNumber]);
                }

                // The name is stored only after a successful load, so Dispose2 tries to unload
                // only modules that actually loaded.
                this._moduleFilenames[moduleFileNameNumber] = moduleFilenames[moduleFileNameNumber]; // Сохраняем в память имя файла чтобы выгрузить скорее всего
            }
            this._isMethodsLoaded = true;
        }
        catch (Exception ex)
        {
            this._isMethodsLoaded = false;
            PlateRecognitionCommon.Logger.LogError(ex.ToString());
        }
    }

    /// <summary>
    /// Changes PATH only for the current process, so native loads in this process can resolve
    /// dependent DLLs from the modules folder. Nothing is changed if PATH cannot be read or already
    /// contains the folder.
    /// </summary>
    private static void AddModulesDirToProcessPath(string modulesFolderPath)
    {
        string currentProcessEnvironmentVariablePath = Environment.GetEnvironmentVariable("PATH");
        if (currentProcessEnvironmentVariablePath == null)
        {
            PlateRecognitionCommon.Logger.LogError("Error get environment variable");
            return;
        }

        PlateRecognitionCommon.Logger.LogInfo($"1) Current process environment variable PATH: {currentProcessEnvironmentVariablePath}");

        // A plain substring test: any PATH entry that contains this folder path as text counts as
        // already present.
        bool isContainsModulesFolderPath = currentProcessEnvironmentVariablePath.Contains(modulesFolderPath);
        if (isContainsModulesFolderPath)
            return;

        // True when PATH is non-empty and does not end with ';'. In that case a separator is put
        // before the new entry. Example: "C:\a" becomes "C:\a;<folder>;", while "C:\a;" becomes
        // "C:\a;<folder>;".
        bool isLastCharSemicolon = 
            currentProcessEnvironmentVariablePath.Any() 
            && currentProcessEnvironmentVariablePath.Last() != ';';

        if (isLastCharSemicolon)
            Environment.SetEnvironmentVariable("PATH", currentProcessEnvironmentVariablePath + $";{modulesFolderPath};");
        else
            Environment.SetEnvironmentVariable("PATH", currentProcessEnvironmentVariablePath + $"{modulesFolderPath};");

        currentProcessEnvironmentVariablePath = Environment.GetEnvironmentVariable("PATH");
        PlateRecognitionCommon.Logger.LogInfo($"2) Current process environment variable PATH: {currentProcessEnvironmentVariablePath}");
    }

    /// <summary>
    /// Функция синхронизации защитных модулей
    /// </summary>
    /// <param name="modulesFolderPath">Папка куда выгружать модули</param>
    private static void SyncProtectionModuleFilesFromAllFoldersToCurrentFolder(string modulesFolderPath)
    {
        // For each protection module file name, makes the file in SpecialPaths.ModulesFolderPath a
        // symbolic link that points to the same name in the vendor-specific folder.
        string[] protectionsModuleFileNames = SpecialPaths.ProtectionModulesFileNames;

        int protectionFilesLength = protectionsModuleFileNames.Length;

        string[] protectionFilesPath = new string[protectionFilesLength];
        string[] protectionFilesPathInLocalFolder = new string[protectionFilesLength];

        string moduleFolder = SpecialPaths.ModulesFolderPath; // Папка для плагин модулей
        for (int protectionModuleFileNumber = 0; protectionModuleFileNumber < protectionFilesLength; protectionModuleFileNumber++)
        {
            protectionFilesPath[protectionModuleFileNumber] = Path.Combine(moduleFolder, protectionsModuleFileNames[protectionModuleFileNumber]);
            protectionFilesPathInLocalFolder[protectionModuleFileNumber] =
                Path.Combine(modulesFolderPath, protectionsModuleFileNames[protectionModuleFileNumber]);

            // Logs each planned link as link path, index, then target path.
            PlateRecognitionCommon.Logger.LogInfo(protectionFilesPath[protectionModuleFileNumber] + $"<===({protectionModuleFileNumber})==>" +
                                                  protectionFilesPathInLocalFolder[protectionModuleFileNumber]);
        }

        // Проверим символические ссылки
        for (int protectionModuleFileNumber = 0; protectionModuleFileNumber < protectionFilesLength; protectionModuleFileNumber++)
        {
            // An existing file that is already a link to the right target is left alone. Any other
            // existing file at that path is deleted before a new link is made.
            if (File.Exists(protectionFilesPath[protectionModuleFileNumber]))
            {
                string linkTarget = SymbolicLinkHelper.GetSymbolicLinkTarget(protectionFilesPath[protectionModuleFileNumber]);
                if (linkTarget == protectionFilesPathInLocalFolder[protectionModuleFileNumber])
                    continue;

                SymbolicLinkHelper.DeleteSymbolicLink(protectionFilesPath[protectionModuleFileNumber]);
            }

            // Создадим символическую ссылку
            SymbolicLinkHelper.CreateFileSymbolicLink(protectionFilesPath[protectionModuleFileNumber], protectionFilesPathInLocalFolder[protectionModuleFileNumber]);
        }
    }


    /// <summary>
    /// Записать имена dll в массив филенаме
    /// </summary>
    private static void AddItemsToModuleFilenames(List<string> selectedVitModules, string[] moduleFilenames, List<string> protectionCountryDlls,
        List<string> requaredCountryDlls)
    {
        // Fills the array in a fixed order (general modules, protection modules, template
        // modules), and that order becomes the native load order. The bounds check skips extra
        // names instead of throwing if the array is too short.
        int moduleCounter = 0;
        foreach (string selectedVitModule in selectedVitModules)
        {
            if (moduleCounter < moduleFilenames.Length)
                moduleFilenames[moduleCounter] = selectedVitModule;
            moduleCounter++;
        }

        foreach (string countryProtection in protectionCountryDlls)
        {
            if (moduleCounter < moduleFilenames.Length)
                moduleFilenames[moduleCounter] = countryProtection;
            moduleCounter++;
        }

        foreach (string requaredCountryDll in requaredCountryDlls)
        {
            if (moduleCounter < moduleFilenames.Length)
                moduleFilenames[moduleCounter] = requaredCountryDll;
            moduleCounter++;
        }
    }

    /// <summary>
    /// Запишем в Vit Libraryes в список инофомрацию фичи
    /// </summary>
    private static void GetCountrySelectedVitModules(List<VitXmlFeature> features, List<string> vitModulesDll, List<string> protectionCountryDllsList, List<string> requaredCountryDllsList)
    {
        // Only the first feature that is general for all apps provides the general module list;
        // any further such features are ignored.
        VitXmlFeature vitXmlFeatures = features.FirstOrDefault(feature => FeatureExtensions.AllAppsGeneral(feature));
        vitModulesDll.AddRange(FeatureExtensions.GetCountryFeatures(vitXmlFeatures));
        VitXmlFeature hostKeyHostXmlFeature = features.FirstOrDefault(feature => FeatureExtensions.HasChannelsApp(feature));
        // Exactly one protection module name is added, taken from the first feature with a
        // channels app. If more than one exists, an error is logged but only the first is used.
        protectionCountryDllsList.Add(FeatureExtensions.GetChannelsAppName(hostKeyHostXmlFeature));
        if (features.Count(feature => FeatureExtensions.HasChannelsApp(feature)) > 1)
        {
            PlateRecognitionCommon.Logger.LogError(@"Error: More one chanels types Hasp in system");
        }
        // Every remaining feature with a templates app adds its template module, so there is one
        // template DLL per selected country feature.
        IEnumerable<string> countryAboutDlls = features.Where(feature => FeatureExtensions.HasTemplatesApp(feature))
            .Select(countryTemplateFeature => FeatureExtensions.GetTemplatesAppName(countryTemplateFeature));
        requaredCountryDllsList.AddRange(countryAboutDlls);
    }

    /// <summary>
    /// Keeps every feature without a templates app, plus each template feature whose parsed id
    /// matches the FeatureId of a requested country. Example: with countries whose ids are 5 and 7,
    /// template features 5, 7 and 9 reduce to 5 and 7. The result is also logged as one line of DLL
    /// names.
    /// </summary>
    private static List<VitXmlFeature> VitXmlFeature(List<AutoVPRSCountry> countriesForLoading, List<VitXmlFeature> allFeatures)
    {
        List<VitXmlFeature> featuresForLoad = allFeatures
            .Where(feature => !FeatureExtensions.HasTemplatesApp(feature) || countriesForLoading.Any(autoVPRSCountry => autoVPRSCountry.FeatureId == FeatureExtensions.ParseId(feature)))
            .ToList();

        string featuresStatus = "Dlls for loading: ";
        foreach (VitXmlFeature feature in featuresForLoad)
        {
            if (FeatureExtensions.HasTemplatesApp(feature))
            {
                featuresStatus += " " + FeatureExtensions.GetTemplatesAppName(feature);
            }

            if (FeatureExtensions.HasChannelsApp(feature))
            {
                featuresStatus += " " + FeatureExtensions.GetChannelsAppName(feature);
            }

            if (FeatureExtensions.AllAppsGeneral(feature))
            {
                string featureDllsNamesStr = FeatureExtensions.GetCountryFeatures(feature)
                    .Aggregate(string.Empty, (current, featureDllName) => current + " " + featureDllName);
                featuresStatus += featureDllsNamesStr;
            }
        }

        PlateRecognitionCommon.Logger.LogInfo(featuresStatus);

        return featuresForLoad;
    }

    /// <summary>
    /// Returns true only when modules loaded, the native recognizer was created for frames up to
    /// maxWidth x maxHeight, and the countries were set. Every failure is logged and returns false
    /// instead of throwing.
    /// </summary>
    public bool OpenRecognizer(uint maxWidth, uint maxHeight, List<AutoVPRSCountry> countriesForLoading)
    {
        try
        {
            LoadModule(countriesForLoading);

            if (_isMethodsLoaded)
            {
                // The pointer is assigned before the check, so IsOpened reflects whether native
                // creation succeeded.
                if ((_vitRecognizer = RecognizerNative.CreateRecognizer(maxWidth, maxHeight)) == IntPtr.Zero)
                {
                    throw new CarException("Fail can't open plate recognizer.");
                }
                // Countries are applied only after the recognizer exists, because the call needs
                // the native pointer.
                SetModuleCountries(countriesForLoading);
                _isVITRecognizerInited = true;
                return _isVITRecognizerInited;
            }
            throw new CarException("Fail can't open plate recognizer: Modules not loaded");
        }
        catch (Exception ex)
        {
            _isVITRecognizerInited = false;
            PlateRecognitionCommon.Logger.LogError(ex.ToString());
            return _isVITRecognizerInited;
        }
    }

    private void SetModuleCountries(List<AutoVPRSCountry> countriesForLoading)
    {
        // Builds one space-separated ANSI string of each country's GetLoadedStr value, with a
        // trailing space. An empty list gives an empty string.
        string loadedCountries = countriesForLoading.Aggregate("", (current, autoVPRSCountry) => current + autoVPRSCountry.GetLoadedStr() + " ");
        IntPtr ansiLoadedCountries = Marshal.StringToHGlobalAnsi(loadedCountries);
        RecognizerNative.SetCountryTemplateEx(_vitRecognizer, ansiLoadedCountries);
        // The unmanaged copy lives only for the duration of the SetCountryTemplateEx call and is
        // freed right after it.
        Marshal.FreeHGlobal(ansiLoadedCountries);
        PlateRecognitionCommon.Logger.LogInfo($"Loaded countries: {loadedCountries}");
    }

    /// <summary>
    /// Copies size structures laid out back to back in native memory into a managed array. The
    /// pointer advances by the marshaled size of HaspNativeInfo each time. Example: with size 3 and
    /// a 40-byte struct, the reads are at offsets 0, 40 and 80.
    /// </summary>
    private static HaspNativeInfo[] GetVitPluginPlatesFromMemory(IntPtr arr, int size)
    {
        HaspNativeInfo[] sciPlate = new HaspNativeInfo[size];

        for (int i = 0; i < size; i++)
        {
            HaspNativeInfo vitPlate = (HaspNativeInfo)Marshal.PtrToStructure(arr, typeof(HaspNativeInfo));
            sciPlate[i] = vitPlate;
            arr = IntPtr.Add(arr, Marshal.SizeOf(typeof(HaspNativeInfo)));
        }

        return sciPlate;
    }

    private void ProcessFramesInvokeNativeDll(MotionFrame currentImage, ref int plateCount, uint samplingRate, ref IntPtr vitPluginPlates, bool isNullAllocatedMemoryForVitPluginImage)
    {
        // Passes the timestamp's Ticks divided by 10, truncated to a whole number. Example:
        // 12345678 ticks gives 1234567.8, which becomes 1234567.
        long timeTicksMs = (long) Math.Round(currentImage.Timestamp.Ticks/10.0, 10);
        if (!isNullAllocatedMemoryForVitPluginImage)
        {
            // Pins the frame buffer so the garbage collector cannot move it while native code
            // reads it through the raw address. The handle is released right after the call.
            GCHandle gc = GCHandle.Alloc(currentImage.ImageData, GCHandleType.Pinned);
            IntPtr vitPluginImageAddressInUnmanagedMemory = gc.AddrOfPinnedObject();
            // The native call fills vitPluginPlates with a plate buffer and sets plateCount. The
            // constant 8 is passed together with the frame width and height.
            int resultFlag = RecognizerNative.ProcessX(this._vitRecognizer, vitPluginImageAddressInUnmanagedMemory,
                currentImage.FrameWidth, currentImage.FrameHeight, 8, timeTicksMs, samplingRate, ref vitPluginPlates, ref plateCount);
            gc.Free();

            if (resultFlag < 0)
            {
                PlateRecognitionCommon.Logger.LogError($"1_VIT module fail.{resultFlag}");
                return;
            }
        }
        else
        {
            // Runs the native step without image data, passing a zero pointer but still giving the
            // frame size, timestamp and sampling rate.
            int resultFlag = RecognizerNative.ProcessX(this._vitRecognizer, IntPtr.Zero,
                currentImage.FrameWidth, currentImage.FrameHeight, 8, timeTicksMs, samplingRate, ref vitPluginPlates, ref plateCount);

            if (resultFlag < 0)
            {
                PlateRecognitionCommon.Logger.LogError($"2_VIT module fail.{resultFlag}");
            }
        }
    }

    /// <summary>
    /// Returns an empty array when no plates are reported. Otherwise the plates are copied into
    /// managed structs before the native buffer is released.
    /// </summary>
    public HaspNativeInfo[] RecognizeFrame(MotionFrame currentImage, uint samplingRate, bool isNullAllocatedMemoryForVitPluginImage)
    {
        HaspNativeInfo[] result = new HaspNativeInfo[0];

        int plateCount = 0;

        IntPtr temppplates = IntPtr.Zero;

        this.ProcessFramesInvokeNativeDll(currentImage, ref plateCount, samplingRate, ref temppplates, isNullAllocatedMemoryForVitPluginImage);

        if (plateCount > 0)
        {
            // The copy must happen before FreePlateX, which releases the memory that temppplates
            // points to.
            result = GetVitPluginPlatesFromMemory(temppplates, plateCount);

            RecognizerNative.FreePlateX(ref temppplates, plateCount);
        }

        return result;
    }

    /// <summary>
    /// Copies the rectangles into one contiguous unmanaged block in array order, hands it to the
    /// recognizer as the zones to analyse, and frees the block after the call returns.
    /// </summary>
    public bool SetPlateRegions(IntRect[] zoning)
    {
        IntPtr ptroi = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(IntRect)) * zoning.Length);

        IntPtr tempo = ptroi;
        foreach (IntRect t in zoning)
        {
            Marshal.StructureToPtr(t, tempo, true);
            tempo = IntPtr.Add(tempo, Marshal.SizeOf(typeof(IntRect)));
        }

        bool result = RecognizerNative.SetAnalisedZones(this._vitRecognizer, zoning.Length, ptroi);
        Marshal.FreeHGlobal(ptroi);
        return result;
    }

    /// <summary>
    /// Converts the fractional size limits to pixels using delta_pix_sizeX, capping both at 0.3 of
    /// it and raising the minimum to at least 20. Example: with delta 640, PlateMinSize 0.1 and
    /// PlateMaxSize 0.5, min is 64 and max is 192. With delta 300 and a 0.05 minimum, 15 is raised
    /// to 20. If both pixel settings are positive, they override these values.
    /// </summary>
    public bool ApplyPlateSizeLimits(ChannelSettings channelSettings, int delta_pix_sizeX, int delta_pix_sizeY)
    {
        bool result = true;
        int size_pix_min;
        if (channelSettings.PlateMinSize <= 0.3)
        {
            size_pix_min = (int)Math.Round(channelSettings.PlateMinSize * delta_pix_sizeX, 1);
        }
        else
        {
            size_pix_min = (int)Math.Round(0.3 * delta_pix_sizeX, 1);
        }

        int size_pix_max;
        if (channelSettings.PlateMaxSize > 0.3)
        {
            size_pix_max = (int)Math.Round(0.3 * delta_pix_sizeX, 1);
        }
        else
        {
            size_pix_max = (int)Math.Round(channelSettings.PlateMaxSize * delta_pix_sizeX, 1);
        }

        if (size_pix_min < 20)
        {
            size_pix_min = 20;
        }

        // A failed setter only clears the result; the remaining setters are still attempted.
        if (!RecognizerNative.SetPlateSizeMin(this._vitRecognizer, size_pix_min))
        {
            result = false;
        }

        if (!RecognizerNative.SetPlateSizeMax(this._vitRecognizer, size_pix_max))
        {
            result = false;
        }

        if (channelSettings.PlatePixSizeMin > 0 && channelSettings.PlatePixSizeMax > 0)
        {
            if (!RecognizerNative.SetPlateSizeMin(this._vitRecognizer, channelSettings.PlatePixSizeMin))
            {
                result = false;
            }

            if (!RecognizerNative.SetPlateSizeMax(this._vitRecognizer, channelSettings.PlatePixSizeMax))
            {
                result = false;
            }
        }

        return result;
    }

    public bool SetScaleFactor(double transformFactor)
    {
        return RecognizerNative.SetScaleFactor(this._vitRecognizer, transformFactor, transformFactor);
    }

    public bool SetScaleFactor(double transformFactorX, double transformFactorY)
    {
        return RecognizerNative.SetScaleFactor(this._vitRecognizer, transformFactorX, transformFactorY);
    }

    /// <summary>
    /// Applies the settings in a fixed order and stops at the first one the recognizer rejects, so
    /// later settings stay unapplied. It always ends by setting the scale factor back to 1 x 1,
    /// which overrides any earlier SetScaleFactor call; call SetScaleFactor after this method.
    /// </summary>
    public bool ApplyChannelSettings(ChannelSettings channelSettings)
    {
        if (!RecognizerNative.SetDebugLogging(this._vitRecognizer, channelSettings.ModuleEnableDebugLog))
        {
            PlateRecognitionCommon.Logger.LogError(@"ERROR SetPlateInverseAnalise");
            return false;
        }
        if (!RecognizerNative.SetPlateExtraAngleAnalise(this._vitRecognizer, channelSettings.PlateExtraAngleAnalise))
        {
            PlateRecognitionCommon.Logger.LogError(@"ERROR SetPlateExtraAngleAnalise");
            return false;
        }
        if (!RecognizerNative.SetPlateProbabilityMin(this._vitRecognizer, channelSettings.PlateProbabilityMin))
        {
            PlateRecognitionCommon.Logger.LogError(@"ERROR SetPlateProbabilityMin");
            return false;
        }
        if (!RecognizerNative.SetPlateStarMax(this._vitRecognizer, channelSettings.PlateStarMax))
        {
            PlateRecognitionCommon.Logger.LogError(@"ERROR SetPlateStarMax");
            return false;
        }
        if (!RecognizerNative.SetDynamicOutputFrameCount(this._vitRecognizer, channelSettings.DynamicOutputFrameCount))
        {
            PlateRecognitionCommon.Logger.LogError(@"ERROR SetDynamicOutputFrameCount");
            return false;
        }
        if (!RecognizerNative.SetDynamicOutputTimeOut(this._vitRecognizer, channelSettings.DynamicOutputTimeout))
        {
            PlateRecognitionCommon.Logger.LogError(@"ERROR SetDynamicOutputTimeOut");
            return false;
        }
        if (!RecognizerNative.SetDynamicDurationWithoutAccess(this._vitRecognizer, channelSettings.DynamicDurationWithoutAccess))
        {
            PlateRecognitionCommon.Logger.LogError(@"ERROR SetDynamicDurationWithoutAccess");
            return false;
        }
        if (!RecognizerNative.SetDynamicComparableTimeMax(this._vitRecognizer, channelSettings.DynamicComparableTimeMax))
        {
            PlateRecognitionCommon.Logger.LogError(@"ERROR SetDynamicComparableTimeMax");
            return false;
        }
        if (!RecognizerNative.SetDynamicComparableSymbolsMin(this._vitRecognizer, channelSettings.DynamicComparableSymbolsMin))
        {
            PlateRecognitionCommon.Logger.LogError(@"ERROR SetDynamicComparableSymbolsMin");
            return false;
        }
        if (!RecognizerNative.SetScaleFactor(this._vitRecognizer, 1, 1))
        {
            PlateRecognitionCommon.Logger.LogError(@"ERROR SetScaleFactor");
            return false;
        }
        return true;
    }
}
