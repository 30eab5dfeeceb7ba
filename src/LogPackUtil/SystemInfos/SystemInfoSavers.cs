/*
 * Creates one instance of each of the four system-info savers in its constructor and exposes them
 * as get-only properties, so all users of one SystemInfoSavers object share the same saver
 * instances.
 */
namespace LogPackUtil.SystemInfos
{
    class SystemInfoSavers
    {
        public EventsLogSaver EventsLogSaver { get; }
        public DxDiagInfoSaver DxDiagInfoSaver { get; }
        public InstalledAppsInfoSaver InstalledAppsInfoSaver { get; }
        public EnvironmentInfoSaver EnvironmentInfoSaver { get; }

        public SystemInfoSavers()
        {
            EventsLogSaver = new EventsLogSaver();
            DxDiagInfoSaver = new DxDiagInfoSaver();
            InstalledAppsInfoSaver = new InstalledAppsInfoSaver();
            EnvironmentInfoSaver = new EnvironmentInfoSaver();
        }
    }
}
