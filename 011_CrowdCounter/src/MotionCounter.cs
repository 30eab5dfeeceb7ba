using Gardalor;
using Gardalor.Analysis;
using CrowdCounter;
using CrowdCounter.Common;
using System;
using System.Collections.Generic;

/// <summary>
/// Простейший алгоритм определения числа людей. В основе обработки кадра лежит объект <see cref="Gardalor.Analysis.MotionMap"/>.
/// <br>Число пикселей, добавленных на карту движения, служит признаком наличия людей и их количества.</br>
/// <br>Формула расчёта числа людей: <c>Σ(QS/H)</c>, где <c>Σ</c> - сумма по всем BLOB-объектам, перекрывающимся с зоной детекции,
/// <c>Q</c> - набор коэффициентов, <c>H</c> - данные о перспективе (См. <see cref="PerspectiveModel"/>).</br>
/// </summary>
public class MotionCounter : CounterBase {
    /// <summary>
    /// The maximum blob height found inside the zones is multiplied by this ratio before being
    /// passed to the perspective model, e.g. 200 px gives 20.
    /// </summary>
    private const double _maxLengthMovingObjectRatio = 0.1;

    public MotionCounter() {
        // Always ready, so this counter is never updated and never trains; its UpdateInterval is
        // never used.
        isReady = true;
    }

    public override void UpdateState(ImageData imageData, MotionMap motionMap, List<DetectZoneDef> zones,
        PerspectiveModel perspModel, int count, CrowdCounterMode mode) {
    }

    public override int[] CountPeople(ImageData imageData, MotionMap motionMap, List<DetectZoneDef> zones,
        PerspectiveModel perspModel, CrowdCounterMode mode, CrowdCounterSettings settings) {
        var movObjLength = SearchMaximumLengthMovingObject(motionMap, zones);
        var maxLengthMovingObject = movObjLength * _maxLengthMovingObjectRatio;

        var counts = new int[zones.Count];
        for (var i = 0; i < zones.Count; i++) {
            var zone = zones[i].Zone;
            counts[i] = GetPeopleCountInZone(motionMap, zone, maxLengthMovingObject, perspModel, mode, settings);
        }
        return counts;
    }

    public override int UpdateInterval => -1;

    public override void PrepareFrame(ImageData imageData, MotionMap motionMap, List<DetectZoneDef> zones, PerspectiveModel perspModel) {
        
    }

    /// <summary>
    /// Возвращает максимальную высоту пересечения BLOB-объекта с одной из зон детекции.
    /// </summary>
    private static double SearchMaximumLengthMovingObject(MotionMap motionMap, List<DetectZoneDef> zones) {
        // Starts at 1, so when no blob meets any zone the height is 1 and the threshold is 0.1.
        double movObjLength = 1;
        foreach (var currMotionObj in motionMap.motionObjects) {
            foreach (var zone in zones) {
                var zoneRect = zone.Zone;
                // Zones are relative; scaling brings them to motion-map pixels before the
                // intersection.
                zoneRect.Scale(motionMap.Width, motionMap.Height);

                zoneRect.Intersect(MotionObjectGeometry.GetBounds(currMotionObj));

                // Intersect with no overlap leaves Rect.Empty, which is skipped.
                if (zoneRect == System.Windows.Rect.Empty) continue;

                var length = zoneRect.Height;

                if (length > movObjLength)
                    movObjLength = length;
            }
        }
        return movObjLength;
    }

    /// <summary>
    /// Возвращает количество людей, перекрывающихся с зоной детекции.
    /// </summary>
    private static int GetPeopleCountInZone(MotionMap motionMap, System.Windows.Rect rect, double distThreshold, PerspectiveModel perspModel,
        CrowdCounterMode mode, CrowdCounterSettings settings) {
        int count = 0;

        System.Windows.Rect zoneRect = rect;
        zoneRect.Scale(motionMap.Width, motionMap.Height);
        
        foreach (var currMotionObj in motionMap.motionObjects) {
            count += GetCountCoeffMovObj(currMotionObj, zoneRect, distThreshold, perspModel);
        }
        return count;
    }

    /// <summary>
    /// Вычисление с помощью формулы <c>QS/H</c>
    /// </summary>
    private static int GetCountCoeffMovObj(MotionObject motionObj, System.Windows.Rect zoneRect, double distThreshold,
        PerspectiveModel perspModel) {
        var y = motionObj.MapHeight;
        var Hxy = perspModel.ComputeLinearResponse(y, motionObj.MaxY, distThreshold);

        // A non-positive perspective height would divide by zero or give a negative count, so the
        // blob counts as no one.
        if (Hxy <= 0) return 0;

        var blobRect = MotionObjectGeometry.GetBounds(motionObj);

        var blobSquare = blobRect.GetArea();

        if (blobSquare < Double.Epsilon) return 0;

        blobRect.Intersect(zoneRect);

        if (blobRect == System.Windows.Rect.Empty) return 0;

        var blobPartSquare = blobRect.GetArea();

        // The pixel count is scaled by the share of the blob box inside the zone, e.g. 400 pixels
        // with half the box inside gives 200.
        var S = motionObj.ObjectPixelsCount * (blobPartSquare / blobSquare);
        var count = S / Hxy;

        double blobBoundingSquare = (motionObj.MaxX - motionObj.MinX) * (motionObj.MaxY - motionObj.MinY);
        // Filling is the share of the blob's own bounding box covered by S; a box with zero width
        // or height makes this infinite or NaN.
        var filling = S / blobBoundingSquare;

        count *= GetMaskCoeff(filling);

        // Any overlapping blob counts as at least one person; otherwise the fraction is truncated,
        // e.g. 2.9 gives 2.
        if (count < 1) return 1; // 1 человек даже если он частично в прямоугольнике
        return (int)count;
    }

    private static double GetMaskCoeff(double solidity) {
        // Sparser blobs get a larger factor: filling 0.25 gives 2, filling 1 gives 0.5.
        return 0.5/solidity;
    }
}
