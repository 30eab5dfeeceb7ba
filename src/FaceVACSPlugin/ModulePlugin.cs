/*
 * Registers the plugin with the host. PluginDefinition.Initialize creates the error logger behind
 * AlrLogMgr, then registers two face event types, the FaceVACSRecognition analyst, and a menu item
 * and real-time visualizer tied to that analyst's type GUID. IdentMenuItem stores the host tool
 * set in Common and keeps at most one visible main window.
 */
using Gardalor;
using FaceVACSPlugin.GUI;
using FaceVACSPlugin.Log;
using Localization;
using Strings = Localization.Strings;
using System;
using System.Collections.Generic;

namespace FaceVACSPlugin
{
    public class IdentMenuItem : Gardalor.ClientMenuItem
    {
        /// <summary>
        /// Set by the constructor, so it refers to the most recently created menu item.
        /// </summary>
        public static IdentMenuItem Instance;

        private GUI.MainWindow currMainWindow;
        public GUI.MainWindow MainWindow
        {
            get { return currMainWindow; }
        }

        public IdentMenuItem()
        {
            Instance = this;
        }

        public override void Initialize(IPluginClientToolSet toolSet)
        {
            Common.HostToolSet = toolSet;
        }

        public override string Name
        {
            get { return Strings.FaceRecognitionPlugin.IdentMenuItemName; }
        }

        /// <summary>
        /// Opens a new window when there is none or the last one is closed or hidden. Otherwise it
        /// restores the existing window from minimized and brings it forward.
        /// </summary>
        public override void OnClicked()
        {
            if (currMainWindow == null || !currMainWindow.IsVisible)
            {
                currMainWindow = new GUI.MainWindow();
                currMainWindow.Show();
                return;
            }
            currMainWindow.WindowState = System.Windows.WindowState.Normal;
            currMainWindow.Activate();
        }

        public override void Dispose()
        {
            if (currMainWindow != null)
            {
                currMainWindow.Close();
                currMainWindow = null;
            }
        }
    }

    public class PluginDefinition : Gardalor.IPlugin
    {
        public static List<FaceVACSRecognition> Instances = new List<FaceVACSRecognition>();

        #region IPlugin Members

        /// <summary>
        /// A new Guid is built on each get, but always with the same value.
        /// </summary>
        public Guid Id
        {
            get { return new Guid("19C96CD8-5D77-4EBF-B474-95893A71157E"); }
        }

        public string Name
        {
            get { return Strings.FaceRecognitionPlugin.ModuleName; }
        }

        public string Manufacturer
        {
            get { return "Example Systems"; }
        }


        public void Initialize(IPluginHost host)
        {
            // Runs before any registration, so AlrLogMgr has a logger once the plugin's types
            // start working.
            IMcLogMgr logMgr = host.GetLogManager();
            logMgr.CreateLogger("ErrorFaceVACS");
            AlrLogMgr.LogMgr = logMgr.GetLogger("ErrorFaceVACS");

            host.RegisterExternalEvent(typeof(FaceDetectedNotifyEvent));
            host.RegisterExternalEvent(typeof(FaceRecognizedEvent));
            host.RegisterAnalyst(typeof(FaceVACSRecognition));
            // Type.GUID comes from the type's Guid attribute if it has one, otherwise from a
            // generated value. The menu item and visualizer are bound to it.
            List<Guid> supportedIfaces = new List<Guid>() { typeof(FaceVACSRecognition).GUID };
            host.RegisterMenuItem(typeof(IdentMenuItem), supportedIfaces);
            host.RegisterRTVisualizer(typeof(FaceInfoVisualizer), supportedIfaces);
        }

        #endregion
    }
}
