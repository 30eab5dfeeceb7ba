using System;

/// <summary>
/// Различные полезные методы...
/// </summary>
public static class ThreadSafeRandom
{
  /// <summary>
  /// Потоко-безопастный метод приводящий к более равномерному распределению случайных чисел при использовании метода Random.Next
  /// </summary>
  private static readonly Random RandObj = new Random();

  /// <summary>
  /// Возвращает случайное целое число в диапазоне от a до b
  /// </summary>
  /// <param name="a">Нижняя граница, включая</param>
  /// <param name="b">Верхняя граница, не включая</param>
  public static int GetRandom(int a, int b)
  {
    // Random is not thread-safe, so every call locks the single shared instance. Sharing one
    // instance also avoids several instances seeded from the same clock tick.
    lock (RandObj)
    {
      // Throws ArgumentOutOfRangeException if a > b. When a == b it returns a.
      return RandObj.Next(a, b);
    }
  }

  /// <summary>
  /// Возвращает случайное неотрицательное целое число, меньшее Int32.MaxValue
  /// </summary>
  public static int GetRandom()
  {
    lock (RandObj)
    {
      return RandObj.Next();
    }
  }

  /// <summary>
  /// Возвращает последовательность случайных байт
  /// </summary>
  /// <param name="desiredCount">Сколько байт необходимо вернуть</param>
  public static byte[] GetRandomBytes(int desiredCount)
  {
    lock (RandObj)
    {
      // A negative count throws here. A count of zero gives an empty array.
      var buffer = new byte[desiredCount];
      RandObj.NextBytes(buffer);
      return buffer;
    }
  }
}
