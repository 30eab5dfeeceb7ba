/*
 * Wires the packing screen by hand: a single resolver tied to this control feeds both the
 * message-box and log viewer services; these, the zipping service and the system-info savers go
 * into LogPackUtilService, whose view model becomes the DataContext. A StartLogPack monitoring
 * event is then logged.
 */
using Gardalor.Util;
using LogPackUtil.SystemInfos;
using System.Windows.Controls;

namespace LogPackUtil
{
    public partial class LogPackUtilView : UserControl
    {
        public LogPackUtilView()
        {
            InitializeComponent();

            ParentWindowResolver parentWindowResolver = new ParentWindowResolver(this);
            var messageBoxService = new MessageBoxService(parentWindowResolver);
            ZippingService zippingService = new ZippingService();
            LogViewService logViewService = new LogViewService(parentWindowResolver);
            var systemInfoSavers = new SystemInfoSavers();
            LogPackUtilService logPackUtilService = new LogPackUtilService(messageBoxService, zippingService,logViewService, systemInfoSavers);
            DataContext = new LogPackUtilViewModel(logPackUtilService);

            Monitoring.LogEvent("StartLogPack");
        }
    }
}
