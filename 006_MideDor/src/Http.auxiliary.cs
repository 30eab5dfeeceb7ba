using System;
using System.Collections.Generic;
using System.Windows;

/// <summary>
///  Класс, реализующий детекцию движения 
/// </summary>
public class MotionRegionMapper
{
    /// <summary>
    /// Коэффициент масштабирования по горизонтали
    /// </summary>
    private double xDevider;
    /// <summary>
    /// Коэффициент масштабирования по вертикали
    /// </summary>
    private double yDevider;
    /// <summary>
    /// Были ли найдены области движения при предыдущем вызове
    /// </summary>
    private bool firstBitOfLastFrame;
    /// <summary>
    /// Метод, вызываемый при наличии областей движения
    /// </summary>
    private Action<Rect[]> newMovementFoundAction;
    /// <summary>
    /// Метод, вызываемый по окончании движения
    /// </summary>
    private Action endMovementFoundAction;
    /// <summary>
    /// Метод вычисления x координаты с учетом масштабирования
    /// </summary>
    private double calculate_x(double coord)
    {
        // With a zero divider the result is 1 rather than a division by zero, so a zero divider
        // collapses every rectangle to no width.
        if (xDevider != 0)
            return coord / xDevider;
        else
            return 1;
    }
    /// <summary>
    /// Метод вычисления y координаты с учетом масштабирования 
    /// </summary>
    private double calculate_y(int coord)
    {
        if (yDevider != 0)
            return coord / yDevider;
        else
            return 1;
    }
    /// <summary>
    /// Конструктор класса, инициализирующий необходимые делегаты и коэффициенты масштабирования;
    /// Флаг наличия движения устанавливается в false.
    /// </summary>
    public MotionRegionMapper(Action<Rect[]> newMovementFoundAction, Action endMovementFoundAction, double deviderX, double deviderY)
    {
        this.newMovementFoundAction = newMovementFoundAction;
        this.endMovementFoundAction = endMovementFoundAction;
        xDevider = deviderX;
        yDevider = deviderY;
        firstBitOfLastFrame = false;
    }
    /// <summary>
    /// Метод отлавливания области на основе пришедших блоков
    /// </summary>
    public void UpdateRegions(MotionBlock[] headers)
    {
        List<Rect> rectangles = new List<Rect>();
        //Перебор всех пришедших блоков
        foreach (var header in headers)
        {
            // Only blocks with Kind 1 and Subtype 1 become rectangles; all others are skipped.
            if ((header.Kind == 1) && (header.Subtype == 1))
            {
                // Width is scaled as the difference of the scaled edges; with a divider of 2, X=10
                // and Width=20 give a Rect at 5 with width 10.
                rectangles.Add(new Rect(calculate_x(header.X), calculate_y(header.Y), calculate_x(header.X + header.Width) - calculate_x(header.X),
                                        calculate_y(header.Y + header.Height) - calculate_y(header.Y)));
            }
        }
        // Each call that finds regions raises the movement callback again, even when motion was
        // already under way.
        if (rectangles.Count > 0)
        {
            firstBitOfLastFrame = true;
            Rect[] cur_rect = new Rect[rectangles.Count];
            rectangles.CopyTo(cur_rect);
            newMovementFoundAction(cur_rect);
        }
        else
        {
            // The end callback fires once, on the first call with no regions after a call that had
            // some.
            if (firstBitOfLastFrame)
            {
                firstBitOfLastFrame = false;
                endMovementFoundAction();
            }
        }
    }
}
