using System;
using Gardalor;

[System.Runtime.InteropServices.Guid("D31A5643-758E-40CB-96CE-8A2DF65CE0AC")]
class PeopleCountingPlugin : IPlugin
    {
    /// <summary>
    /// The returned Id matches the Guid attribute on this class.
    /// </summary>
    public Guid Id
        {
        get { return new Guid("D31A5643-758E-40CB-96CE-8A2DF65CE0AC"); }
        }

    public string Name
        {
        get { return "PeopleCounting.Server"; }
        }

    public string Vendor
        {
        get { return "Contoso Systems Ltd"; }
        }

    public void Initialize(IPluginHost host)
        {
        PluginLog.InitializeLogging(host);

        // The analyst type is registered only after the bootstrap call has run with the host.
        host.RegisterAnalyst( typeof(PeopleCountingAnalyst) );
        }
    }
