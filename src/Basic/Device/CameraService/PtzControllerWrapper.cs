/*
 * Exposes a PTZ controller that the base class rebuilds from the primary stream's factory on each
 * connection. Every IPtzController and IPtzControllerV32 call is forwarded to the current instance
 * with its arguments unchanged. No member validates, clamps or converts values, so ranges and
 * units are whatever the underlying controller accepts. The base class drives the order:
 * CreateController, then ControllerReinitialization after a connection, and CleanUp after a
 * disconnect.
 */
using System.Drawing;
using Gardalor.IpDevices.PTZ;

namespace Basic.Device.CameraService
{
    internal class PtzControllerWrapper : ControllerWrapperBase<PtzControllerFactory>, IPtzController, IPtzControllerV32
    {
        /// <summary>
        /// Typed as the V32 interface so one field serves both interfaces the wrapper implements;
        /// null until CreateController runs, so earlier calls throw NullReferenceException.
        /// </summary>
        private IPtzControllerV32 _controller;

        public PtzControllerWrapper(CameraStreamProvider cameraServiceProvider)
            : base(cameraServiceProvider)
        {
        }

        protected override void CreateController(PtzControllerFactory controllerFactory)
        {
            // If the factory's controller does not implement IPtzControllerV32, the cast throws
            // InvalidCastException, which the base class logs, leaving the previous controller, or
            // null, in place.
            _controller = (IPtzControllerV32)controllerFactory.CreatePtzController();
        }
    
        protected override void ControllerReinitialization()
        {
            _controller.Reinitialization();
        }

        /// <summary>
        /// Public, so it can also be called directly; the base class calls it on disconnect and
        /// logs any exception, while a direct caller receives the exception.
        /// </summary>
        public override void CleanUp()
        {
            _controller.CleanUp();
        }

        public PtzCapabilities GetCapabilities()
        {
            return _controller.GetCapabilities();
        }

        public string[] GetPresetsNames()
        {
            return _controller.GetPresetsNames();
        }

        /// <summary>
        /// The preset index is passed as is; no bounds check against GetPresetsNames happens here.
        /// </summary>
        public void SetPresetPosition(int presetIndex)
        {
            _controller.SetPresetPosition(presetIndex);
        }

        public void MoveToHome()
        {
            _controller.MoveToHome();
        }

        public void Stop()
        {
            _controller.Stop();
        }

        /// <summary>
        /// Pan and tilt speeds reach the controller unchanged, including zero or negative values.
        /// </summary>
        public void StepMove(int panSpeed, int tiltSpeed)
        {             
            _controller.StepMove(panSpeed, tiltSpeed);
        }

        public void ContiniousMove(int panSpeed, int tiltSpeed)
        {
            _controller.ContiniousMove(panSpeed, tiltSpeed);
        }

        public void StepZoomIn(int step)
        {
            _controller.StepZoomIn(step);
        }

        public void StepZoomOut(int step)
        {
            _controller.StepZoomOut(step);
        }

        public void ContiniousZoomIn(int speed)
        {
            _controller.ContiniousZoomIn(speed);
        }

        public void ContiniousZoomOut(int speed)
        {
            _controller.ContiniousZoomOut(speed);
        }

        public double GetMaxZoomFactor()
        {
            return _controller.GetMaxZoomFactor();
        }

        public double GetCurrentZoomFactor()
        {
            return _controller.GetCurrentZoomFactor();
        }

        public void SetZoomFactor(double factor)
        {
            _controller.SetZoomFactor(factor);
        }
    
        public void ZoomTele()
        {
            _controller.ZoomTele();
        }

        public void ZoomWide()
        {
            _controller.ZoomWide();
        }

        /// <summary>
        /// The point and frame size are passed together untouched, as are the rectangle and frame
        /// size in ShowRect; no coordinate conversion happens in the wrapper.
        /// </summary>
        public void MoveTo(Point point, Size frameSize)
        {
            _controller.MoveTo(point, frameSize);
        }

        public void ShowRect(Rectangle rect, Size frameSize)
        {
            _controller.ShowRect(rect, frameSize);
        }

        public void SetAutoFocus()
        {
            _controller.SetAutoFocus();
        }

        public void FocusFar(int step)
        {
            _controller.FocusFar(step);
        }

        public void FocusNear(int step)
        {
            _controller.FocusNear(step);
        }

        public void ContiniousFocusFar(int speed)
        {
            _controller.ContiniousFocusFar(speed);
        }

        public void ContiniousFocusNear(int speed)
        {
            _controller.ContiniousFocusNear(speed);
        }

        public void SetAutoIris()
        {
            _controller.SetAutoIris();
        }

        public void IrisOpen(int step)
        {
            _controller.IrisOpen(step);
        }

        public void IrisClose(int step)
        {
            _controller.IrisClose(step);
        }

        public void ContiniousIrisOpen(int speed)
        {
            _controller.ContiniousIrisOpen(speed);
        }

        public void ContiniousIrisClose(int speed)
        {
            _controller.ContiniousIrisClose(speed);
        }

        public void TurnOnInfraredLight()
        {
            _controller.TurnOnInfraredLight();
        }

        public void TurnOffInfraredLight()
        {
            _controller.TurnOffInfraredLight();
        }

        public void TurnOnWiper()
        {
            _controller.TurnOnWiper();
        }

        public void TurnOffWiper()
        {
            _controller.TurnOffWiper();
        }

        public void RunWasher()
        {
            _controller.RunWasher();
        }

        /// <summary>
        /// The relative zoom is a double and the absolute zoom below is an int, each forwarded
        /// without conversion.
        /// </summary>
        public void SetRelativeCamerasPosition(int panRelativePositionInDegrees, int tiltRelativePositionInDegrees, double zoomRelativeFactor)
        {
            _controller.SetRelativeCamerasPosition(panRelativePositionInDegrees, tiltRelativePositionInDegrees, zoomRelativeFactor);
        }

        public void SetAbsolutePosition(int panAbsolutePositionInDegrees, int tiltAbsolutePositionInDegrees, int zoomAbsoluteFactor)
        {
            _controller.SetAbsolutePosition(panAbsolutePositionInDegrees, tiltAbsolutePositionInDegrees, zoomAbsoluteFactor);
        }

        /// <summary>
        /// Returns whatever position object the controller returns, with no caching in the wrapper.
        /// </summary>
        public AbsoluteCameraPosition GetAbsolutePosition()
        {
            return _controller.GetAbsolutePosition();
        }

        public void TurnOnBlackAndWhiteMode()
        {
            _controller.TurnOnBlackAndWhiteMode();
        }

        public void TurnOffBlackAndWhiteMode()
        {
            _controller.TurnOffBlackAndWhiteMode();
        }

        public void TurnOnBackLightMode()
        {
            _controller.TurnOnBackLightMode();
        }

        public void TurnOffBackLightMode()
        {
            _controller.TurnOffBackLightMode();
        }
    }
}
