using System;
using System.Collections.Generic;
using System.Windows;

/// <summary>
/// Supplies how a part moves the cursor between two timed points, both for sampling at an instant
/// and for listing the nodes of that move.
/// </summary>
public interface ITrajectoryAlgorithm
{
    Point InterpolatePoint(Point begin, Point end, DateTime beginInstant, DateTime endInstant, DateTime instant);
    /// <summary>
    /// Callers drop the first and last returned entries as the segment's own endpoints, so the list
    /// is expected to include both ends.
    /// </summary>
    List<TimedPoint> BuildSegments(Point begin, Point end, DateTime beginInstant, DateTime endInstant);
}

/// <summary>
/// Часть траектории без перелета между звеньями.
/// </summary>
abstract class TrajectoryPart
{
    /// <summary>
    /// Начальное время траектории.
    /// </summary>
    protected DateTime startTime;

    /// <summary>
    /// Конечное время траектории.
    /// </summary>
    protected DateTime endTime;

    /// <summary>
    /// Начальная точка курсора мыши.
    /// </summary>
    protected Point startPoint;

    /// <summary>
    /// Конечная точка курсора мыши.
    /// </summary>
    protected Point endPoint;

    /// <summary>
    /// Идентификатор камеры.
    /// </summary>
    protected Guid cameraId;

    /// <summary>
    /// Кадр
    /// </summary>
    protected Guid planId;

    /// <summary>
    /// Алгоритм расчета промежуточных точек траектории.
    /// </summary>
    protected ITrajectoryAlgorithm planner;

    /// <summary>
    /// Начальное время траектории.
    /// </summary>
    internal DateTime StartTime
    {
        get
        {
            return startTime;
        }
        set
        {
            startTime = value;
        }
    }

    /// <summary>
    /// Конечное время траектории.
    /// </summary>
    internal DateTime EndTime
    {
        get
        {
            return endTime;
        }
        set
        {
            endTime = value;
        }
    }

    /// <summary>
    /// Начальная точка курсора мыши.
    /// </summary>
    internal Point StartPoint
    {
        get
        {
            return startPoint;
        }
        set
        {
            startPoint = value;
        }
    }

    /// <summary>
    /// Конечная точка курсора мыши.
    /// </summary>
    internal Point EndPoint
    {
        get
        {
            return endPoint;
        }
        set
        {
            endPoint = value;
        }
    }

    /// <summary>
    /// Идентификатор камеры.
    /// </summary>
    internal Guid CameraId
    {
        get
        {
            return cameraId;
        }
    }

    /// <summary>
    /// Идентификатор кадра.
    /// </summary>
    internal Guid PlanId
    {
        get
        {
            return planId;
        }
    }

    /// <summary>
    /// Camera parts include both ends of their window; inter-camera parts exclude them, so a shared
    /// boundary instant belongs to the camera part.
    /// </summary>
    internal abstract bool ContainsTime(DateTime instant);

    internal abstract Point GetCursorPosition(DateTime instant);

    /// <summary>
    /// Список промежуточных узлов траектории курсора мыши во времени.
    /// </summary>
    /// <returns></returns>
    internal abstract List<TimedPoint> BuildNodes();

    protected abstract string GetKindName();

    /// <summary>
    /// Преобразоваие части траеткории курсора мыши в строку для отладочных целей.
    /// </summary>
    /// <returns></returns>
    internal string Describe()
    {
        // Plan is Guid.Empty for inter-camera parts.
        string result = string.Format("{0} Trajectory part: Camera={1} Plan={2}", GetKindName(), cameraId, planId);
        result += Environment.NewLine + "Time: " + FormatTime() + Environment.NewLine + "Nodes: " + FormatPoints();

        return result;
    }

    protected virtual string FormatTime()
    {
        return string.Format("{0:HH:mm:ss.fff}-{1:HH:mm:ss.fff}", StartTime, EndTime);
    }

    protected virtual string FormatPoints()
    {
        return string.Format("({0:F1};{1:F1})-({2:F1};{3:F1})", StartPoint.X, StartPoint.Y, EndPoint.X, EndPoint.Y);
    }
}

/// <summary>
/// Movement inside one camera, bent at a middle point: start to middle over StartTime..MiddleTime,
/// then middle to end over MiddleTime..EndTime.
/// </summary>
class CameraPart : TrajectoryPart
{
    /// <summary>
    /// Конструктор части траектории внутри камеры.
    /// </summary>
    /// <param name="beginInstant">Начальная дата курсора мыши.</param>
    /// <param name="endInstant">Конечная дата курсора мыши.</param>
    /// <param name="timeStamp">Промежуточная временная метка курсора мыши.</param>
    /// <param name="beginNode">Начальная точка.</param>
    /// <param name="endNode">Конечная точка.</param>
    /// <param name="server">Идентификатор камеры.</param>
    internal CameraPart(DateTime beginInstant, DateTime endInstant, DateTime timeStamp, 
        Point beginNode, Point endNode, Point controlPoint, 
        Guid server, Guid planId, ITrajectoryAlgorithm persone)
    {
        startTime = beginInstant;
        endTime = endInstant;
        // MiddleTime is expected to lie between the start and end times; both halves interpolate
        // across it.
        middleTime = timeStamp;
        startPoint = beginNode;
        endPoint = endNode;
        middlePoint = controlPoint;
        cameraId = server;
        this.planId = planId;
        planner = persone;
    }

    /// <summary>
    /// Промежуточная точка курсора мыши.
    /// </summary>
    protected Point middlePoint;

    /// <summary>
    /// Промежуточная точка курсора мыши.
    /// </summary>
    internal Point MiddlePoint
    {
        get 
        { 
            return middlePoint;
        }
        set 
        { 
            middlePoint = value; 
        }
    }

    /// <summary>
    /// Промежуточная временная метка курсора мыши.
    /// </summary>
    protected DateTime middleTime;

    /// <summary>
    /// Промежуточная временная метка курсора.
    /// </summary>
    internal DateTime MiddleTime
    {
        get
        {
            return middleTime;
        }
        set
        {
            middleTime = value;
        }
    }

    internal override bool ContainsTime(DateTime instant)
    {
        return instant >= StartTime && instant <= EndTime;
    }

    internal override Point GetCursorPosition(DateTime timeStamp)
    {
        // The middle instant itself is taken from the first half, which ends exactly at
        // MiddlePoint.
        if (timeStamp <= middleTime)
        {
            return planner.InterpolatePoint(StartPoint, MiddlePoint, StartTime, MiddleTime, timeStamp);
        }
        else
        {
            return planner.InterpolatePoint(MiddlePoint, EndPoint, MiddleTime, EndTime, timeStamp);
        }
    }

    /// <summary>
    /// Список промежуточных узлов траектории курсора мыши во времени.
    /// </summary>
    /// <returns></returns>
    internal override List<TimedPoint> BuildNodes()
    {
        // Inner nodes of both halves come first and the middle node is appended last, so the list
        // is not in time order.
        var result = new List<TimedPoint>();

        var trajectoryNode = planner.BuildSegments(StartPoint, MiddlePoint, StartTime, MiddleTime);
        // Index 0 and the last index are the segment endpoints; skipping them leaves only inner
        // nodes, and a list of two or fewer contributes nothing.
        for (int i = 1; i < trajectoryNode.Count - 1; i++)
        {
            result.Add(trajectoryNode[i]);
        }

        trajectoryNode = planner.BuildSegments(MiddlePoint, EndPoint, MiddleTime, EndTime);
        for (int i = 1; i < trajectoryNode.Count - 1; i++)
        {
            result.Add(trajectoryNode[i]);
        }

        // The middle point is added explicitly because it is an endpoint of both halves and so is
        // skipped by both loops.
        result.Add(new TimedPoint() { Position = MiddlePoint, Time = MiddleTime });

        return result;
    }

    protected override string GetKindName()
    {
        return "Camera";
    }

    protected override string FormatTime()
    {
        return string.Format("{0:HH:mm:ss.fff}-{1:HH:mm:ss.fff}-{2:HH:mm:ss.fff}", StartTime, MiddleTime, EndTime);
    }

    protected override string FormatPoints()
    {
        return string.Format("({0:F1};{1:F1})-({2:F1};{3:F1})-({4:F1};{5:F1})", 
            StartPoint.X, StartPoint.Y, MiddlePoint.X, MiddlePoint.Y, EndPoint.X, EndPoint.Y);
    }
}

/// <summary>
/// Jump between cameras as one segment; it carries no plan, so PlanId is Guid.Empty.
/// </summary>
class InterCameraPart : TrajectoryPart
{
    /// <summary>
    /// Конструктор части траектории между камерами.
    /// </summary>
    /// <param name="beginInstant">Начальная дата курсора мыши.</param>
    /// <param name="endInstant">Конечная дата курсора мыши.</param>
    /// <param name="beginNode">Начальная точка.</param>
    /// <param name="endNode">Конечная точка.</param>
    /// <param name="server">Идентификатор камеры.</param>
    internal InterCameraPart(DateTime beginInstant, DateTime endInstant,
        Point beginNode, Point endNode, 
        Guid server, ITrajectoryAlgorithm persone)
    {
        startTime = beginInstant;
        endTime = endInstant;
        startPoint = beginNode;
        endPoint = endNode;
        cameraId = server;
        planId = Guid.Empty;
        planner = persone;
    }

    /// <summary>
    /// Open at both ends so boundary instants go to the neighbouring camera parts.
    /// </summary>
    internal override bool ContainsTime(DateTime instant)
    {
        return instant > StartTime && instant < EndTime;
    }

    internal override Point GetCursorPosition(DateTime timeStamp)
    {
        return planner.InterpolatePoint(StartPoint, EndPoint, StartTime, EndTime, timeStamp);
    }

    /// <summary>
    /// Список промежуточных узлов траектории курсора мыши во времени.
    /// </summary>
    /// <returns></returns>
    internal override List<TimedPoint> BuildNodes()
    {
        var trajectoryNode = planner.BuildSegments(StartPoint, EndPoint, StartTime, EndTime);
        var result = new List<TimedPoint>();
        // Only inner nodes are kept; the endpoints belong to the adjacent camera parts.
        for (int i = 1; i < trajectoryNode.Count - 1; i++)
        {
            result.Add(trajectoryNode[i]);
        }

        return result;
    }

    protected override string GetKindName()
    {
        return "Intercamera";
    }
}
