using System;
using System.Windows;
using System.Windows.Media;

public static class VectorRotation
{
    // Выполняет поворот вектора на заданный угол.
    public static Vector ShiftFor(Vector inVector, double angle)
    {
        Matrix rotation = Matrix.Identity;
        // The sign is negated and radians converted to degrees for Matrix.Rotate.
        rotation.Rotate(-angle / Math.PI * 180);
        return rotation.Transform(inVector);
    }

    // Возвращает направление, повёрнутое на угол
    public static PlanDirection CreateRotatedDirection(TrackDirection direction, double angle)
    {
        // The angle is negated again, so the two negations cancel before Matrix.Rotate.
        return new PlanDirection(ShiftFor(direction.Direction, -angle));
    }
}
