using System;
using System.Reflection;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using PlateRecognition.Common;

/// <summary>
/// Утилиты
/// </summary>
internal static class EngineLoader
{
    private const string EngineFolderName = "recar2";
    private static string GuardLibrary64 = "GrdAPI64.DLL";
    private static string GuardLibrary32 = "GrdAPI32.DLL";

    /// <summary>
    /// Returns false, rather than throwing, when the engine is missing or a library fails to load;
    /// other exception types still propagate.
    /// </summary>
    public static bool LoadEngineAssemblies()
    {
        try
        {
            if (!EngineLibraryPaths.CheckEngineLibraryExists())
            {
                return false;
            }		  		

            var fileName = "";

            // Every DLL in the engine folder is loaded except the two guard libraries, which are
            // skipped by exact, case-sensitive file name.
            foreach (var filePath in Directory.GetFiles(Path.Combine(EngineLibraryPaths.EngineModulesPath, EngineFolderName),"*.dll"))
            {
                fileName = Path.GetFileName(filePath);

                if (fileName != GuardLibrary64 && 
                    fileName != GuardLibrary32 )                    
                {                
                    Assembly.LoadFrom(filePath);
                }
            }
            return true;
        }
        catch (DirectoryNotFoundException directoryException)
        {
            var message = "Автономера Light. Не найдены библиотеки распознавания автономеров. Необходимо переустановить Модуль распознавания автомобильных номеров.";
            message += " Путь поиска:";
            message += Path.Combine(EngineLibraryPaths.EngineModulesPath, EngineFolderName);

            PlateRecognitionCommon.Logger.LogInfoException(directoryException, message);

            return false;
        }
        catch (FileLoadException loadException)
        {
            string message = "Автономера Light. Ошибка загрузки библиотеки распознавания автономеров. Необходимо переустановить Модуль распознавания автомобильных номеров.";

            PlateRecognitionCommon.Logger.LogException(loadException, message);

            return false;
        }
		catch(BadImageFormatException e)
		{
            var s = "Автономера Light. Ошибка загрузки библиотеки распознавания автономеров. Возможно, не совпадает разрядность Макроскоп и Модуля автономеров.";
			PlateRecognitionCommon.Logger.LogException(e, s);
			
			return false;
		}
    }
}
