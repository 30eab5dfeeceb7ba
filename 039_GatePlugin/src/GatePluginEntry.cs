/*
 * Hooks the gate plate-sending action into the host. When the host also implements
 * IInternalActionHost, GateSendPlateInternalAction is registered as an internal action type, and
 * in either case the host's log manager is then passed to LogHelper.
 */
using System;
using Gardalor;
using GatePlugin;

[PluginGUIName("GatePlugin")]
[PluginHasSettings]
internal class GatePluginEntry : IPlugin
{
    private readonly Guid _id = new Guid("797C7558-4293-4A4E-A7FA-68CCE8B4F168");
    private readonly string _name = "Gate action plugin";
    private readonly string _description = string.Empty;

    public Guid Id
    {
        get { return _id; }
    }

    public string Name
    {
        get { return _name; }
    }

    public string Description
    {
        get { return _description; }
    }

    public void Initialize(IPluginHost host)
    {
        if (host is IInternalActionHost ActionHost)
        {
            ActionHost.RegisterInternalActionType(typeof(GateSendPlateInternalAction));
        }
        IMcLogMgr logManager = host.GetLogManager();
        GatePlugin.LogHelper.InitializeLogger(logManager);
    }

}
