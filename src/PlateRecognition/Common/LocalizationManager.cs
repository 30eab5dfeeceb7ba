/*
 * Public static slot for the shared ILocalizationManager, which callers assign and read.
 */
using Localization;

namespace PlateRecognition.Common
{
    public static class LocalizationManager
    {
        public static ILocalizationManager LocManager;
    }
}
