/*
 * Registers the event processor and event type with the host, then fills the static logger and
 * file manager slots that the rest of the plugin reads.
 */
using System;
using Gardalor;

namespace OrionPlugin
{
    public class OrionPluginDefinition : IPlugin
    {
        /// <summary>
        /// Same GUID as the Guid attribute on OrionRecognizedEvent.
        /// </summary>
        public Guid Id => new Guid("17EE3457-8FC2-4C0F-B133-EF11D0C4F38C");
        public string Name => "Event Processor";
        public string Manufacturer => "Event Processor";

        public void Initialize(IPluginHost host)
        {
            host.RegisterEventProcessor(typeof(OrionEventProcessor));
            host.RegisterExternalEvent(typeof(OrionRecognizedEvent));
            var frameMgr = host.GetLogManager();
            frameMgr.CreateLogger("ErrorOrion");
            AlrLogMgr.LogMgr = frameMgr.GetLogger("ErrorOrion");
            // GetOldEventsFromFile waits until this assignment happens.
            FileTransactionManager.TransactionManager = host.CreatePluginHostFabric().CreateFileTransactionManager();
        }
    }
}
