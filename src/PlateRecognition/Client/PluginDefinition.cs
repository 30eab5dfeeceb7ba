/*
 * Registers the client side of the plate-recognition plugin with the host. Initialize first fills
 * the shared static loggers and app info in PlateRecognitionCommon, which other client code such
 * as the report export logs through. It then registers the real-time visualizer, a menu item and
 * two analyst clients.
 */
using System;
using System.Runtime.InteropServices;
using AutoVPRSPlugin;
using Gardalor.RealTimeFrameProviding;
using Gardalor.Archiving;
using PlateRecognition.Client.Common;
using System.Windows;
using System.Windows.Controls;
using GUISDK;
using Localization;
using Strings = Localization.Strings;
using PlateRecognition.Common;
using PlateRecognition.Client.Visualizing;
using PlateRecognition.Client.CarDatabase;
using GUISDK.Controls;
using System.IO.Compression;
using System.Windows.Threading;
using CommonTools;
using PlateRecognition.Client.Report;
using Gardalor;
using Gardalor.GUI;
using GUISDK.Helpers;
using System.Windows.Forms;
using PlateRecognition.Client.Configurator.VitSettingsEditor;
using PlateRecognition.Client.Configurator.LannoNiaSettingsEditor;

namespace PlateRecognition.Client
{
    #region Классы и перечисления

    /// <summary>
    /// Определение плагина
    /// </summary>
    [Guid("1B718099-7856-4600-BF01-D69398CBF97D")]
    internal class PluginDefinition : IPlugin
    {
        #region Характеристики


        public Guid Id
        {
            // Returns the same value as the class's Guid attribute, so both identify the plugin
            // alike.
            get { return new Guid("1B718099-7856-4600-BF01-D69398CBF97D"); }
        }

        public string Name
        {
            get { return Strings.AutoVPRSPlugin.Name + ". Client."; }
        }

        public string Manufacturer
        {
            get { return "Example Vision Systems"; }
        }

        #endregion

        public void Initialize(IPluginHost host)
        {
            //Инициализируем  общие члены классы:
            PlateRecognitionCommon.Logger =
                host.GetLogManager().GetLogger("AutoVPRS");
            PlateRecognitionCommon.ReplicationLogger =
                host.GetLogManager().GetLogger("PlateDbReplication");
            PlateRecognitionCommon.AppInfo = host.GetAppInfo();

            // The visualizer and the menu item are shown only for the event ids in this list; the
            // analyst clients are registered without one.
            var visibleForEventIds = PlateRecognitionCommon.RecognitionEnginesIds;

            //Регистрируем плагины
            host.RegisterRTVisualizer(typeof(CarVisualizer), visibleForEventIds);

            host.RegisterMenuItem(typeof(CarDatabaseToolPanelButton), visibleForEventIds);

            host.RegisterAnalystClient(typeof(LannoNiaClient));

            host.RegisterAnalystClient(typeof(VitClient));
        }

        /// <summary>
        /// Same value as the plate event id built inside CarViewerPanelItemVm's constructor.
        /// </summary>
        public static Guid PlateEventId
                                = new Guid("C9D6D086-C965-4CF8-AEF6-85B3894E3A4A");

    }

    #endregion
}
