/*
 * Reports the recognition module as available only when the engine libraries exist and both vendor
 * module folders are present.
 */
using System.IO;

namespace PlateRecognition.Common.Settings.Vit.Feature
{
    public static class PluginCommon
    {
        public static bool IsModuleAvailiable()
        {
            return EngineLibraryPaths.CheckEngineLibraryExists() & (Directory.Exists(SpecialPaths.AaotbFolderPath) && Directory.Exists(SpecialPaths.EoawtFolderPath));
        }
    }
}
