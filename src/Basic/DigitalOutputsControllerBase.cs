/*
 * Base class for digital output controllers. The constructor copies the address, the narrow flag,
 * the login and the password out of ConnectionParameters into fields and a NetworkCredential for
 * subclasses to use. By default Reinitialization and CleanUp do nothing, GetCapabilities returns
 * the Capabilities field, and SetOutput and GetOutputsStates throw NotSupportedException unless
 * overridden.
 */
using System;
using System.Collections.Generic;
using Gardalor.IpDevices.IO;
using System.Net;
using Gardalor.RealTimeFrameProviding;
using Basic.Diagnostics;

namespace Basic
{
    public abstract class DigitalOutputsControllerBase : IDigitalOutputsController
    {
        #region Data members

        protected ConnectionParameters ConParams;

        /// <summary>
        /// имя камеры в виде IP адреса или имя хоста
        /// </summary>
        protected string Address;

        protected DigitalOutputsCapabilities Capabilities;

        /// <summary>
        /// флаг камеры с узким разрешением
        /// </summary>
        protected bool IsNarrow;

        protected readonly AsyncGate connectionGate = new AsyncGate(false);

        protected NetworkCredential credentials = new NetworkCredential();

        #endregion

        /// <summary>
        /// Leaves ConParams, Address and IsNarrow at their defaults, and credentials without a user
        /// name or password.
        /// </summary>
        protected DigitalOutputsControllerBase()
        {
        }

        protected DigitalOutputsControllerBase(ConnectionParameters conParams)
        {
            ConParams = conParams;
            IsNarrow = conParams.IsNarrow;
            Address = conParams.Address;
            credentials.UserName = conParams.Login;
            credentials.Password = conParams.Password;
        }

        #region IDigitalOutputsController Members

        public virtual void Reinitialization()
        {
        }

        public virtual void CleanUp()
        {
        }

        /// <summary>
        /// Capabilities is not assigned in this class, so this returns the field's default unless a
        /// subclass sets it.
        /// </summary>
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

        #endregion
    }
}
