/*
 * Base class for digital output controllers. The parameterized constructor copies the address,
 * narrow flag and login into protected fields, and each operation is a virtual default.
 * Reinitialization and CleanUp do nothing, and GetCapabilities returns whatever a subclass stored.
 * Setting outputs and reading their states throw NotSupportedException unless a subclass overrides
 * them.
 */
using System;
using System.Net;
using System.Collections.Generic;
using Gardalor.IpDevices.IO;
using Gardalor.RealTimeFrameProviding;

public abstract class DigitalOutputsControllerBase : IDigitalOutputsController
{
    protected ConnectionParameters ConParams;
    protected string Address;
    protected DigitalOutputsCapabilities Capabilities;
    protected bool IsNarrow;

    protected readonly MoveThrottle ReinitGate = new MoveThrottle(false);

    protected NetworkCredential Credentials = new NetworkCredential();

    /// <summary>
    /// Leaves ConParams and Address unset and Credentials without a user name or password, so a
    /// subclass using this constructor must fill them itself.
    /// </summary>
    protected DigitalOutputsControllerBase()
    {
    }

    protected DigitalOutputsControllerBase(ConnectionParameters conParams)
    {
        ConParams = conParams;

        IsNarrow = conParams.IsNarrow;
        Address = conParams.Address;

        Credentials.UserName = conParams.Login;
        Credentials.Password = conParams.Password;
    }

    public virtual void Reinitialization()
    {
    }

    public virtual void CleanUp()
    {
    }

    public virtual DigitalOutputsCapabilities GetCapabilities()
    {
        return Capabilities;
    }

    public virtual void SetOutput(int portId, int value)
    {
        throw new NotSupportedException();
    }

    public virtual void SetOutput(int portId, DigitalImpulse[] pulses)
    {
        throw new NotSupportedException();
    }

    public virtual List<DigitalPort> GetOutputsStates()
    {
        throw new NotSupportedException();
    }
}
