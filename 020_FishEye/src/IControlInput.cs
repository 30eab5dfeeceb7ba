using System;

/// <summary>
/// A source of the fisheye view's moves (the joystick, the keyboard): pan/tilt speeds, zoom steps and their stops,
/// which FishEyeController turns into the view's settings.
/// </summary>
internal interface IControlInput
{
    event Action<int, int> PanTiltRequested;

    event Action StopRequested;

    event Action<int> ZoomRequested;

    event Action ZoomStopped;
}
