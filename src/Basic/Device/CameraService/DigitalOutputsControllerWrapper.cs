/*
 * Exposes a digital outputs controller that the base class rebuilds from the primary stream's
 * factory on each connection, and forwards every call to the current instance.
 */
using Gardalor.IpDevices.IO;

namespace Basic.Device.CameraService
{
    internal class DigitalOutputsControllerWrapper : ControllerWrapperBase<IDigitalOutputsControllerFactory>, IDigitalOutputsController
    {
        /// <summary>
        /// Null until the base class calls CreateController, so any forwarded call made before then
        /// throws NullReferenceException.
        /// </summary>
        private IDigitalOutputsController _controller;

        public DigitalOutputsControllerWrapper(CameraStreamProvider cameraServiceProvider)
            : base(cameraServiceProvider)
        {
        }

        protected override void CreateController(IDigitalOutputsControllerFactory controllerFactory)
        {
            // Each connection replaces the previous instance; the old one is released only through
            // CleanUp on disconnect, not here.
            _controller = controllerFactory.CreateDigitalOutputsController();
        }
    
        protected override void ControllerReinitialization()
        {
            _controller.Reinitialization();
        }

        public override void CleanUp()
        {
            _controller.CleanUp();
        }

        public DigitalOutputsCapabilities GetCapabilities()
        {
            return _controller.GetCapabilities();
        }

        public void SetOutput(int portId, int value)
        {
            _controller.SetOutput(portId, value);
        }
        
        public void SetOutput(int portId, DigitalImpulse[] pulses)
        {
            _controller.SetOutput(portId, pulses);
        }
        
        public System.Collections.Generic.List<DigitalPort> GetOutputsStates()
        {
            return _controller.GetOutputsStates();
        }
    }
}
