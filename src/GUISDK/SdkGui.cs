using System.Windows;

namespace GUISDK
{
    /// <summary>What the client programs set up in WPF before their first window.</summary>
    public static class SensorScreenHelper
    {
        /// <summary>
        /// WPF's tablet (stylus) support handles touch screens' input by itself, which locks up windows on some touch
        /// screens; the programs take the screens' input as the mouse's: every tablet device is taken from WPF.
        /// </summary>
        public static void FixWpfTabletSupportProblems()
        {
            var tablets = System.Windows.Input.Tablet.TabletDevices;
            var stylusLogic = typeof(System.Windows.Input.InputManager).Assembly.GetType("System.Windows.Input.StylusLogic");
            if (stylusLogic == null || tablets.Count == 0)
                return;
            var current = stylusLogic.GetProperty("CurrentStylusLogic", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static)?.GetValue(null, null);
            var remove = current?.GetType().GetMethod("OnTabletRemoved", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);
            if (remove == null)
                return;
            while (tablets.Count > 0)
                remove.Invoke(current, new object[] { (uint)0 });
        }
    }

    public static class SdkGui
    {
        /// <summary>The SDK's standard resources for the application's windows: the source holds no resource dictionary of the SDK, so there is none to add.</summary>
        public static void InitializeStandartResources()
        {
        }

        /// <summary>The SDK's dark style of scroll viewers (the face panel's list): the source holds no resource dictionary of the SDK, so there is none to add.</summary>
        public static void InitializeDarkScrollViewer()
        {
        }

        /// <summary>What the SDK's controls and the plug-ins' client parts get from the running client.</summary>
        public static class SdkGuiFabric
        {
            /// <summary>The client's log of the plug-ins' GUI.</summary>
            public static Gardalor.IMcLogger GetAlrMgrLogger()
            {
                return ErrorLogger.GetLogger("PluginsGui");
            }
        }
    }
}
