using System;
using System.Collections.Generic;
using System.Linq;

/// <summary>
/// Различные математические методы
/// </summary>
public class RangeMapper2
{
  /// <summary>
  /// Нижняя граница исходного диапазона
  /// </summary>
  private double Alpha;
  /// <summary>
  /// Верхняя граница исходного диапазона
  /// </summary>
  private double Beta;
  /// <summary>
  /// Нижняя граница целевого диапазона
  /// </summary>
  private double A;
  /// <summary>
  /// Верхняя граница целевого диапазона
  /// </summary>
  private double B;

  /// <summary>
  /// Конструктор
  /// </summary>
  public RangeMapper2(){}
  /// <summary>
  /// Конструктор
  /// </summary>
  public RangeMapper2(double alpha, double beta, double a, double b)
  {
    // The source range must be set before values are mapped. Equal bounds make the division yield
    // Infinity or NaN rather than throw.
    this.SetSourceRange(alpha, beta);
    this.SetRange(a, b);
  }
  /// <summary>
  /// Конструктор
  /// </summary>
  public RangeMapper2(double alpha, double beta)
  {
    this.SetSourceRange(alpha, beta);
  }

  /// <summary>
  /// Задает целевой диапазон.
  /// </summary>
  public void SetRange(double a, double b)
  {
    this.A = a;
    this.B = b;
  }
  /// <summary>
  /// Задает исходный диапазон.
  /// </summary>
  public void SetSourceRange(double alpha, double beta)
  {
    this.Alpha = alpha;
    this.Beta = beta;
  }

  /// <summary>
  /// Принимает значение в старом диапазоне и переводит его в новый диапазон с сохранением на сколько далеко значение находиться от границ
  /// </summary>
  /// <param name="value">Старое значение</param>
  public double ToTarget(double value)
  {
    // Both bound pairs are passed in reverse order. The linear map is the same either way: with
    // source 0..10 and target 0..100, 5 maps to 50.
    return ToTarget(value, this.Beta, this.Alpha, this.B, this.A);
  }
  /// <summary>
  /// Выполняет обратное преобразование значения
  /// </summary>
  public double ToSource(double value)
  {
    // This is the inverse of ToTarget with the same argument order, so 50 maps back to 5 for the
    // ranges above.
    return ToSource(value, this.Beta, this.Alpha, this.B, this.A);
  }

  /// <summary>
  /// Принимает значение в старом диапазоне и переводит его в новый диапазон с сохранением на сколько далеко значение находиться от границ
  /// </summary>
  /// <param name="value">Старое значение</param>
  /// <param name="a">Нижняя граница старого диапазона</param>
  /// <param name="b">Верхняя граница старого диапазона</param>
  /// <param name="c">Нижняя граница нового диапазона</param>
  /// <param name="d">Верхняя граница нового диапазона</param>
  public static double ToTarget(double value, double a, double b, double c, double d)
  {
    // Linear interpolation. With old 0..10, new 0..100 and value 5: (5-0)/(10-0)*(100-0)+0 = 50.
    // Values outside the old range extrapolate beyond the new one.
    return (value - a) / (b - a) * (d - c) + c;
  }
  /// <summary>
  /// Выполняет обратное преобразование значения
  /// </summary>
  public static double ToSource(double value, double a, double b, double c, double d)
  {
    // Solves the ToTarget formula for value. With a=0, b=10, c=0, d=100 and value 50: (-10*50 - 0
    // + 0)/(0-100) = 5.
    return ((a - b) * value - d * a + b * c) / (c - d);
  }

  /// <summary>
  /// Этот метод с помощью функции Aggregate(), из коллекции целочисленных значений выбирает наиболее близкое к target
  /// </summary>
  public static int FindClosest(IEnumerable<int> values, int target)
  {
    // An empty sequence throws InvalidOperationException. On a tie the comparison is strict, so
    // the later element wins: for {4, 6} and target 5 the result is 6.
    return values.Aggregate((a, b) => Math.Abs(a - target) < Math.Abs(b - target) ? a : b);
  }
}
