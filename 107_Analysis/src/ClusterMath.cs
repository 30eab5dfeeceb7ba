using Gardalor.Analysis;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;

public static class ClusterMath
{
    /// <summary>
    /// Вычисляет цветовое расстояние между двумя точками с учётом близости к белому.
    /// </summary>
    /// <param name="r1">Красный компонент первой точки (0–255).</param>
    /// <param name="g1">Зелёный компонент первой точки (0–255).</param>
    /// <param name="b1">Синий компонент первой точки (0–255).</param>
    /// <param name="r2">Красный компонент второй точки (0–255).</param>
    /// <param name="g2">Зелёный компонент второй точки (0–255).</param>
    /// <param name="b2">Синий компонент второй точки (0–255).</param>
    /// <returns>Взвешенное расстояние между цветами.</returns>
    public static double WeightedColorDistance(byte r1, byte g1, byte b1, byte r2, byte g2, byte b2)
    {
        // Plain Euclidean RGB distance; the result below only scales it by how bright the pair is.
        double distance = Math.Sqrt((r1 - r2) * (r1 - r2) + (g1 - g2) * (g1 - g2) + (b1 - b2) * (b1 - b2));
        // Sum of both points' weighted channels; the weights are half of 0.3/0.59/0.11 divided by
        // 256, so two white points give about 0.998 and two black points give 0.
        double brightness = (r1 + r2) * 0.0005859375 + (g1 + g2) * 0.00115234375 + (b1 + b2) * 0.00021484375;
        // Factor runs from about 0.98 for black pairs down to 0.5 for white pairs (tanh(2)≈0.96,
        // tanh(0)=0), so bright colours count as closer than dark ones at equal RGB distance.
        return distance * (0.5 + 0.5 * Math.Tanh(2.0 * (1.0 - brightness)));
    }

    /// <summary>
    /// Присоединяет один цветовой кластер к другому и переносит метки его пикселей в маске.
    /// </summary>
    /// <param name="motionObject">Объект с пиксельными данными движущегося объекта.</param>
    /// <param name="target">Результирующий цветовой кластер (аккумулирует пиксели).</param>
    /// <param name="source">Добавляемый цветовой кластер (исходный).</param>
    /// <param name="newId">Новый идентификатор объекта для обновления в маске.</param>
    /// <param name="oldId">Старый идентификатор объекта, подлежащий замене.</param>
    /// <param name="labels">Маска принадлежности пикселей объектам.</param>
    /// <param name="roi">Область интереса.</param>
    /// <param name="width">Ширина изображения для расчёта адреса пикселя.</param>
    public static unsafe void MergeCluster(MotionObject motionObject, ColorCluster target, ColorCluster source, int newId, int oldId, int* labels, Rect roi, int width)
    {
        int index;
        short x;
        int count = motionObject.ObjectPixelsCount;
        // Count is taken before AddRange so the means below divide by the combined size; if both
        // clusters are empty this is zero.
        int mergedCount = target.clpix.Count + source.clpix.Count;
        target.x1 += source.x1;
        target.y1 += source.y1;
        target.r1 += source.r1;
        target.g1 += source.g1;
        target.b1 += source.b1;
        // Means are refreshed from the summed accumulators, so x1/y1/r1/g1/b1 must be sums of the
        // pixels in clpix for the result to be a true average.
        target.sr = target.r1 / mergedCount;
        target.sg = target.g1 / mergedCount;
        target.sb = target.b1 / mergedCount;
        target.sx = target.x1 / mergedCount;
        target.sy = target.y1 / mergedCount;
        // Walks every pixel of the motion object, not just the source cluster, and relabels only
        // those still marked oldId.
        for (index = 0; index < count; index++)
        {
            x = motionObject.motionX[index];
            int offset = motionObject.motionY[index] * width + x;
            if (labels[offset] == oldId)
            {
                labels[offset] = newId;
            }
        }
        target.clpix.AddRange(source.clpix);
        // The source keeps its pixel list and sums; only the flag marks it as absorbed, so callers
        // must skip inactive clusters.
        source.active = false;
    }

    /// <summary>
    /// Удаляет из списка краевые кластеры, похожие на фон: самый верхний, самый левый и самый правый.
    /// </summary>
    /// <param name="clusters">Список кластеров цветов для фильтрации.</param>
    public static void RemoveEdgeClusters(List<ColorCluster> clusters)
    {
        // Order matters: the top cluster is removed first, so the side search never picks the
        // removed one; each step indexes clusters[0] and throws on an empty list.
        RemoveTopCluster(clusters);
        RemoveSideClusters(clusters);
    }

    /// <summary>
    /// Удаляет небольшой округлый кластер с наименьшей координатой Y, если его цвет отмечен флагами.
    /// </summary>
    /// <param name="clusters">Список цветовых кластеров для анализа.</param>
    private static void RemoveTopCluster(List<ColorCluster> clusters)
    {
        // Smallest sy is the highest cluster on screen, since image Y grows downward.
        ColorCluster cc = clusters[0];
        for (int l = 1; l < clusters.Count; l++)
        {
            if (clusters[l].sy < cc.sy)
                cc = clusters[l];
        }
        int total = clusters.Sum(c => c.clpix.Count);
        ColorFlags rq = ColorConverter.ClassifyColor(cc.Maxclustercolor.R,
            cc.Maxclustercolor.G, cc.Maxclustercolor.B);
        if (
            !rq.IsPrimary
            && !rq.IsNeutral
            )
            return;
        // Keeps the top cluster unless it holds at most 20% of all pixels; a cluster of 20 out of
        // 100 pixels is still removed.
        if (!(cc.clpix.Count / (double)total <= 0.2))
            return;
        ColorExtractor.ComputeAxes(
            cc.clpix
                .Select(pix => pix.X)
                .ToList(),
            cc.clpix
                .Select(pix => pix.Y)
                .ToList(),
            out var axis1,
            out var axis2);
        // Only near-round clusters are dropped: the axis ratio must lie strictly between 0.5 and
        // 2.
        if (!(axis1 / axis2 > 0.5 && axis1 / axis2 < 2.0))
            return;
        clusters.Remove(cc);
    }

    /// <summary>
    /// Удаляет малые кластеры нейтрального цвета в крайних левой и правой точках.
    /// </summary>
    /// <param name="clusters">Список цветовых кластеров для обработки.</param>
    private static void RemoveSideClusters(List<ColorCluster> clusters)
    {
        ColorCluster lp = clusters[0];
        for (int l = 1; l < clusters.Count; l++)
        {
            if (clusters[l].sx < lp.sx)
                lp = clusters[l];
        }
        // sn is the cluster's share of all pixels, so only clusters under 20% qualify.
        bool removeLeftmost = lp.sn < 0.2
            && ColorConverter.ClassifyColor(lp.Maxclustercolor.R,
                lp.Maxclustercolor.G, lp.Maxclustercolor.B).IsNeutral;
        if (removeLeftmost)
            clusters.Remove(lp);
        // Rightmost search runs after a possible left removal; with one cluster left it may be the
        // same cluster as before, and an empty list throws here.
        ColorCluster rp = clusters[0];
        for (int l = 1; l < clusters.Count; l++)
        {
            if (clusters[l].sx > rp.sx)
                rp = clusters[l];
        }
        bool removeRightmost = rp.sn < 0.2
            && ColorConverter.ClassifyColor(rp.Maxclustercolor.R,
                rp.Maxclustercolor.G, rp.Maxclustercolor.B).IsNeutral;
        if (removeRightmost)
            clusters.Remove(rp);
    }
}
