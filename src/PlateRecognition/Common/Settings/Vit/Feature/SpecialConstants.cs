/*
 * Holds the fixed names that SpecialPaths joins into absolute locations: vendor IDs that pick a
 * module folder, library and config file names, and folder names under the SDK root.
 */
namespace PlateRecognition.Common.Settings.Vit.Feature
{
    public class SpecialConstants
    {
        /// <summary>
        /// GetModuleFolder matches this ID to the aaotb module folder, and the next one to the
        /// eoawt folder.
        /// </summary>
        public const string VitHaspVendorAaotbId = "106763";
        public const string VitHaspVendorEoawtId = "107392";
        public const string CommonVitSdkDllName = @"McAutoVit.dll";
        public const string ModuleBoDllName = @"Bo-2.dll";
        public const string ModuleVodiDllName = @"Vodi-2.dll";
        public const string DynamicParamsFileName = @"ChannelSettings.xml";
        public const string FeaturesFileName = @"PluginSdkFeaturesCfg_v1.12.xml";
        public const string OldFeaturesFileName = @"PluginCmnTemplatesCfg.xml";
        public const string TemplatesMapFileName = @"templates_map.txt";
        public const string SdkVersionFileName = @"PluginSdkVersion.txt";
        /// <summary>
        /// Folder under Program Files that serves as the SDK root when the registry gives no path.
        /// </summary>
        public const string AutoSdkFolderName = @"BrirarelAuto";
        public const string TypeForDocsFolderName = @"types_for_docs";
        public const string VitModulesFolderName = @"modules";
        public const string CfgFolderName = @"cfg";
        public const string AaotbFolderName = @"aaotb";
        public const string EoawtFolderName = @"eoawt";
    }
}
