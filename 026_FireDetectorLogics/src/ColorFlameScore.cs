#region

using System;

#endregion

public class ColorFlameScore : FlameScoreBase
{
    #region Методы

    /// <summary>
    ///     Детектор возможен к использованию, если в классе детектора присутствует хотя бы одни данные (конфигурация,
    ///     пиксельные массивы, маски, координаты до цели, размеры цели), без которых детектор не будет работать.
    /// </summary>
    /// <returns>true - если в классе детектора достаточно данных для корректной работы, false - в противном случае.</returns>
    public override Boolean IsReady()
    {
        return true;
    } // end IsReady.

    /// <summary>
    ///     Оценка принадлежности пикселя огню по его цвету.
    /// </summary>
    /// <param name="r">Значение R в rgb.</param>
    /// <param name="g">Значение G в rgb.</param>
    /// <param name="b">Значение B в rgb.</param>
    /// <returns>1 - цвет пикселя соответствует огню, 0 - иначе.</returns>
    public override Double GetFlameScore(Byte r, Byte g, Byte b)
    {
        Double H, S, L, f;
        // The converter takes channels in B, G, R order, so the arguments are swapped relative to
        // this method's signature.
        ColorSpace.BgrToHsl(b, g, r, out H, out S, out L);

        // With S of zero this gives infinity or NaN, which fails the ratio test, so grey pixels
        // score 0.
        f = L/S;
        // Saturation and lightness must lie in 5..60 ranges and lightness exceed saturation by
        // under 1.8 times, e.g. S 20, L 30 gives 1.5 and scores 1.
        if (S >= 5 && S <= 40 && L >= 5 && L <= 60 && f > 1 && f < 1.8)
        {
            return 1;
        } // end if.

        return 0;
    } // end GetFlameScore.

    #endregion
} // end class ColorFlameScore.
