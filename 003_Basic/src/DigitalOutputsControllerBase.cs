/*
 * Abstract base for controllers of a device's digital outputs. The connection-parameter
 * constructor copies the address, narrow flag and login into protected fields and creates empty
 * capabilities. Derived classes then use these fields with the shared CGI client. The virtual
 * members either do nothing, return the stored capabilities, or throw NotImplementedException, so
 * a derived controller must override whichever output operations it supports.
 */
using System.Net;
using System.Collections.Generic;
using System;

using Gardalor.RealTimeFrameProviding;
using Gardalor.IpDevices.IO;

public abstract class DigitalOutputsControllerBase : IDigitalOutputsController
{
    protected ConnectionParameters ConParams;

    protected string Address;

    protected DigitalOutputsCapabilities Capabilities;

    protected bool narrow;

    protected readonly CgiWebClient CommandExecutor = new CgiWebClient(false);

    protected NetworkCredential Credential = new NetworkCredential();

    /// <summary>
    /// Leaves every field except the CGI client and the empty credential unset, so Capabilities
    /// stays null unless a derived class assigns it.
    /// </summary>
    protected DigitalOutputsControllerBase()
    {
    }

    protected DigitalOutputsControllerBase(ConnectionParameters conParams)
    {
        ConParams = conParams;
        narrow = conParams.IsNarrow;
        Address = conParams.Address;
        Credential.UserName = conParams.Login;
        Credential.Password = conParams.Password;
        Capabilities = new DigitalOutputsCapabilities();
    }

    public virtual void Reinitialization()
    {
        return;
    }

    // Освобождение ресурсов
    public virtual void CleanUp()
    {
        return;
    }

    public virtual DigitalOutputsCapabilities GetCapabilities()
    {
        return Capabilities;
    }

    /// <summary>
    /// The two SetOutput overloads and GetOutputsStates throw until a derived class overrides them,
    /// so callers of an unsupported operation get NotImplementedException.
    /// </summary>
    public virtual void SetOutput(int portId, int value)
    {
        throw new NotImplementedException();
    }

    public virtual void SetOutput(int portId, DigitalImpulse[] pulses)
    {
        throw new NotImplementedException();
    }

    public virtual List<DigitalPort> GetOutputsStates()
    {
        throw new NotImplementedException();
    }
}
