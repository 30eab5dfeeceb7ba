using Gardalor;
using Gardalor.Analysis;
using CrowdCounter;
using CrowdCounter.Common;
using Rectangle = System.Drawing.Rectangle;
using System.Collections.Generic;
using System.Windows;

/// <summary>
/// Base for a counting algorithm. The analyst locks on the instance around CountPeople and
/// UpdateState, so both run under that lock.
/// </summary>
public abstract class CounterBase {
    /// <summary>
    /// Возвращает <c>true</c>, если алгоритм готов к подсчёту.
    /// </summary>
    protected bool isReady;

    public bool IsReady {
        get { return isReady; }
    }

    /// <summary>
    /// Возвращает массив - количество человек в зонах детекции.
    /// <br>Используется при обработке кадра.</br>
    /// </summary>
    public abstract int[] CountPeople(ImageData imageData, MotionMap motionMap, List<DetectZoneDef> zones,
        PerspectiveModel perspModel, CrowdCounterMode mode, CrowdCounterSettings settings);

    /// <summary>
    /// Number of frame calls between UpdateState calls while the counter is not ready; it must not
    /// be zero, because it is used as a modulus.
    /// </summary>
    public abstract int UpdateInterval { get; }

    /// <summary>
    /// Обновляет состояние алгоритма по текущему кадру.
    /// <br>Используется при обработке кадра.</br>
    /// </summary>
    public abstract void UpdateState(ImageData imageData, MotionMap motionMap, List<DetectZoneDef> zones,
        PerspectiveModel perspModel, int count, CrowdCounterMode mode);

    /// <summary>
    /// Подготавливает данные текущего кадра.
    /// <br>Используется при обработке кадра.</br>
    /// </summary>
    public abstract void PrepareFrame(ImageData imageData, MotionMap motionMap,
        List<DetectZoneDef> zones, PerspectiveModel perspModel);


    /// <summary>
    /// Переводит прямоугольник в относительных координатах в пиксельный прямоугольник.
    /// </summary>
    protected Rectangle ToPixelRect(Rect rect, System.Drawing.Size size) {
        // Relative coordinates are truncated to whole pixels, e.g. X = 0.25 on a 640-pixel width
        // gives 160.
        return new Rectangle((int) (rect.X * size.Width), (int) (rect.Y * size.Height),
            (int) (rect.Width * size.Width), (int) (rect.Height * size.Height));
    }
}
