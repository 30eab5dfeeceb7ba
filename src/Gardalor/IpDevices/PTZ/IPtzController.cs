using System.Drawing;

namespace Gardalor.IpDevices.PTZ
{
    /// <summary>
    /// A camera's pan, tilt, zoom, focus and iris control, as the camera service hands it out.
    /// </summary>
    public interface IPtzController
    {
        void Reinitialization();

        void CleanUp();

        PtzCapabilities GetCapabilities();

        string[] GetPresetsNames();

        void SetPresetPosition(int presetIndex);

        void MoveToHome();

        void Stop();

        void StepMove(int panSpeed, int tiltSpeed);

        void ContiniousMove(int panSpeed, int tiltSpeed);

        void StepZoomIn(int step);

        void StepZoomOut(int step);

        void ContiniousZoomIn(int speed);

        void ContiniousZoomOut(int speed);

        double GetMaxZoomFactor();

        double GetCurrentZoomFactor();

        void SetZoomFactor(double factor);

        void ZoomTele();

        void ZoomWide();

        void MoveTo(Point point, Size frameSize);

        void ShowRect(Rectangle rect, Size frameSize);

        void SetAutoFocus();

        void FocusFar(int step);

        void FocusNear(int step);

        void ContiniousFocusFar(int speed);

        void ContiniousFocusNear(int speed);

        void SetAutoIris();

        void IrisOpen(int step);

        void IrisClose(int step);

        void ContiniousIrisOpen(int speed);

        void ContiniousIrisClose(int speed);

        void TurnOnInfraredLight();

        void TurnOffInfraredLight();

        void TurnOnWiper();

        void TurnOffWiper();

        void RunWasher();
    }
}
