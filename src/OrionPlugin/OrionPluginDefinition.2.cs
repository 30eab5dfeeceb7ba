/*
 * Entry point the host calls to register the processor and event types. It creates the ErrorOrion
 * logger and the file transaction manager and stores them in the static AlrLogMgr.LogMgr and
 * FileTransactionManager.TransactionManager. The processor's file loading waits for that manager.
 */
using System;
using System.Reflection;
using Gardalor;

namespace OrionPlugin
{
    [Obfuscation(Exclude = false, ApplyToMembers = true)]
    public class OrionPluginDefinition : IPlugin
    {
        public Guid Id => new Guid("17EE3457-8FC2-4C0F-B133-EF11D0C4F38C");

        public string Name => "Event Processor";

        public string Manufacturer => "Event Processor";

        public void Initialize(IPluginHost host)
        {
            host.RegisterEventProcessor(typeof(OrionEventProcessor));
            host.RegisterExternalEvent(typeof(OrionRecognizedEvent));

            IMcLogMgr logManager = host.GetLogManager();
            logManager.CreateLogger("ErrorOrion");
            AlrLogMgr.LogMgr = logManager.GetLogger("ErrorOrion");
            FileTransactionManager.TransactionManager = host.CreatePluginHostFabric().CreateFileTransactionManager();
        }
    }


}
