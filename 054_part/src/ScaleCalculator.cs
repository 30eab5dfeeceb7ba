public class ScaleCalculator
{
    //Конвертация масштаба
    private const double METER_IN_PIXELS = 45.0;                    //Количество пикселей в 1 метре
    private const double MAX_VALUE = 18.0;
    private const double MIN_VALUE = 12.0;
    /// <summary>
    /// The integer division gives 250.
    /// </summary>
    private const double MAX_WIDTH = 500 / 2;                      //Максимальная ширина клотоиды, /2 - от центра

    public ScaleCalculator()
    {
    }

    /// <summary>
    /// Проверка на выход граней клотоиды за границы рисования
    /// </summary>
    public bool IsWidthOutOfRange(double width)
    {
        return width > MAX_WIDTH;
    }

    public double METER_IN_PX_LEFT_RIGHT(double value)
    {
        double X = value / METER_IN_PIXELS;
        // The result is clamped to the range [12, 18]: a value of 450 px gives 10 and returns 12,
        // and 900 px gives 20 and returns 18.
        if (X > MAX_VALUE) { return MAX_VALUE; }
        if (X < MIN_VALUE) { return MIN_VALUE; }
        return X;
    }

    public double METER_IN_PX_TOP_BOT(double value)
    {
        // Unlike the left/right conversion, this result is not clamped.
        return value / 25d;
    }
}
