/*
 * Registers the abandoned-object analyst client with the host and ties the real-time visualiser to
 * that client.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using Gardalor;

[Guid("511C5456-DE53-4F00-87B2-1FEB8E7CCE21")]
public class AbandonedObjectClientPlugin : IPlugin
{
    #region Методы
	public Guid Id { 
        // Returns the same value as the class's Guid attribute, so the two must stay equal.
        get { return new Guid("511C5456-DE53-4F00-87B2-1FEB8E7CCE21"); }
    }

    public string Name
    {
        get { return "AbandonedObject.Client"; }
    }

    public string HostName { 
        get { return "Example Vendor"; }
    }

    public void Initialize(IPluginHost host)
    {
        host.RegisterAnalystClient(typeof(AbandonedObjectAnalystClient));
        // This Guid matches the Guid attribute on AbandonedObjectAnalystClient, and that match
        // binds the visualiser to the client.
        var videoAnalystClientIds = new List<Guid>()
        {
            Guid.Parse("EDF48EE0-55B0-75C0-93A0-98E739AA6124")
        };
        host.RegisterRTVisualizer(typeof(AbandonedObjectVisualiser), videoAnalystClientIds);
    }

    #endregion
}
