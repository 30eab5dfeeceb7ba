/*
 * Converts the camera's current raw pan, tilt and zoom plus a normalized frame offset into new raw
 * pan and tilt. Raw values become radians, and the offset is scaled by the field of view divided
 * by the zoom. The two orientations are then composed as quaternions, and the rotated forward
 * vector is read back as angles.
 */
using System;

/// <summary>
/// Пересчитывает смещение точки на кадре в абсолютные углы поворота камеры
/// </summary>
internal class ProjectionMath
{
    private const double ZoomDivider = 10d;
    private const double AngleScale = 10000d;
    private const double HorizontalFieldOfView = 1.0471975511965976;
    private const double VerticalFieldOfView = 0.5890486225480862;

    /// <summary>
    /// Вычисляет новые значения поворота и наклона
    /// по текущему положению камеры и смещению на кадре
    /// </summary>
    public static void ConvertToPanTilt(ushort pan, ushort tilt, ushort zoom,
        double offsetX, double offsetY, out ushort newPan, out ushort newTilt)
    {
        // Zoom 20 gives a factor of 2, which halves the field of view that scales each offset;
        // zoom 0 makes this divisor zero.
        var zoomFactor = zoom / ZoomDivider;
        // Raw angles are ten-thousandths of a radian shifted by π: raw 31416 gives about 0, and
        // raw 0 gives -π.
        var panAngle = pan / AngleScale - Math.PI;
        var tiltAngle = tilt / AngleScale - Math.PI;
        var panOffset = HorizontalFieldOfView / zoomFactor * offsetX;
        var tiltOffset = VerticalFieldOfView / zoomFactor * offsetY;
        double resultPan, resultTilt;
        Rotate(panAngle, tiltAngle, panOffset, tiltOffset,
            out resultPan, out resultTilt);
        // Atan2 gives -π..π and Asin gives -π/2..π/2, so after adding π and scaling both stay
        // between 0 and 62831, within ushort range.
        newPan = (ushort)((resultPan + Math.PI) * AngleScale);
        newTilt = (ushort)((resultTilt + Math.PI) * AngleScale);
    }

    private static void Rotate(double pan, double tilt,
        double panOffset, double tiltOffset,
        out double resultPan, out double resultTilt)
    {
        var current = FromAngles(pan, tilt);
        var offset = FromAngles(panOffset, tiltOffset);
        var combined = current.Multiply(offset);
        var direction = RotateForwardVector(combined);
        resultPan = Math.Atan2(direction.X, direction.Z);
        resultTilt = Math.Asin(direction.Y);
    }

    private static Quaternion FromAngles(double pan, double tilt)
    {
        var halfPan = pan / 2d;
        var halfTilt = tilt / 2d;
        var w = Math.Cos(halfPan) * Math.Cos(halfTilt);
        var x = -Math.Cos(halfPan) * Math.Sin(halfTilt);
        var y = Math.Sin(halfPan) * Math.Cos(halfTilt);
        var z = Math.Sin(halfPan) * Math.Sin(halfTilt);
        return new Quaternion(w, x, y, z);
    }

    private static Quaternion RotateForwardVector(Quaternion rotation)
    {
        var inverse = rotation.Inverse();
        // (0, 0, 0, 1) is the Z axis as a pure quaternion, which q·v·q⁻¹ rotates; Rotate reads pan
        // from its X and Z and tilt from its Y.
        var forward = new Quaternion(0d, 0d, 0d, 1d);
        var rotated = rotation.Multiply(forward);
        return rotated.Multiply(inverse);
    }
}
