/*
 * Keeps an ordered list of trajectory parts and reports the cursor position and camera at a given
 * moment. The first part whose time range contains the moment supplies the position. A moment
 * before the first part or after the last is pinned to that part's start or end point. Describe
 * joins each part's debug text under its index.
 */
using System;
using System.Collections.Generic;
using System.Windows;

/// <summary>
/// Траектория.
/// </summary>
class Trajectory
{
    /// <summary>
    /// Траектория.
    /// </summary>
    private List<TrajectoryPart> _trajectoryParts;

    /// <summary>
    /// Траектория.
    /// </summary>
    internal List<TrajectoryPart> Parts
    {
        get
        {
            return _trajectoryParts ?? (_trajectoryParts = new List<TrajectoryPart>());
        }
    }

    /// <summary>
    /// Определяет положение курсора в данный момент времени.
    /// </summary>
    /// <param name="instant">Данный момент времени.</param>
    /// <returns></returns>
    internal PointResult GetCurrentCursorPosition(DateTime instant)
    {
        var trajectoryPoint = new PointResult();

        // With no parts the result is returned without any field set here.
        if (Parts.Count == 0)
        {
            return trajectoryPoint;
        }

        // Parts are checked in list order, so where ranges touch or overlap the earlier part wins.
        for (int i = 0, iCount = Parts.Count; i < iCount; i++)
        {
            if ( Parts[i].ContainsTime(instant) )
            {
                trajectoryPoint.CameraId = Parts[i].CameraId;
                trajectoryPoint.Point = Parts[i].GetCursorPosition(instant);
                return trajectoryPoint;
            }
        }

        // A moment in a gap between parts passes neither check and leaves the result unfilled.
        if (instant < Parts[0].StartTime)
        {
            trajectoryPoint.Point = Parts[0].StartPoint;
            trajectoryPoint.CameraId = Parts[0].CameraId;
        }

        if (instant > Parts[Parts.Count - 1].EndTime)
        {
            trajectoryPoint.Point = Parts[Parts.Count - 1].EndPoint;
            trajectoryPoint.CameraId = Parts[Parts.Count - 1].CameraId;
        }

        return trajectoryPoint;
    }

    /// <summary>
    /// Преобразоваие траеткории в строку для отладочных целей.
    /// </summary>
    /// <returns></returns>
    internal virtual string Describe()
    {
        string result = "Trajectory: ";

        if (Parts != null && Parts.Count > 0)
        {
            for (int i = 0, count = Parts.Count; i < count; i++)
            {
                result = result + Environment.NewLine + i + Environment.NewLine + Parts[i].Describe();
            }              
        }

        return result;
    }
}
