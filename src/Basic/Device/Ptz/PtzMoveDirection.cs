using System;

namespace Basic.Device.Ptz
{
    /// <summary>
    /// Направление горизонтального и вертикального движения объектива РТЗ-камеры.
    /// </summary>
    /// <remarks>
    /// Возможно комбинирование возвращаемых значений,
    /// с помощью побитового логического ИЛИ.
    /// </remarks>
    [Flags]
    public enum PtzMoveDirection
    {
        /// <summary>
        /// Движение объектива РТЗ-камеры влево.
        /// </summary>
        Left = 0x1,

        /// <summary>
        /// Движение объектива РТЗ-камеры вправо.
        /// </summary>
        Right = 0x2,

        /// <summary>
        /// Движение объектива РТЗ-камеры вверх.
        /// </summary>
        Up = 0x4,

        /// <summary>
        /// Движение объектива РТЗ-камеры вниз.
        /// </summary>
        Down = 0x8
    }
}
