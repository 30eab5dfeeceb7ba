using System;
using System.Collections.Generic;
using System.Windows;

namespace ClientLib
{
    /// <summary>
    /// Базовый класс части траектории - тут указывается промежуток времени, когда эта часть актуальна.
    /// </summary>
    internal abstract class TrajectoryPart
    {
        /// <summary>
        /// Дата и время начала этого промежутка
        /// </summary>
        protected DateTime startTime;
        /// <summary>
        /// Дата и время конца
        /// </summary>
        protected DateTime endTime;
        
        /// <summary>
        /// координаты камеры в начале отрезка
        /// </summary>
        protected Point startPoint;
        /// <summary>
        /// координаты камеры в конце отрезка
        /// </summary>
        protected Point endPoint;

        /// <summary>
        /// Идентификатор плана
        /// </summary>
        protected Guid planId;

        /// <summary>
        /// id отслеживаемой камеры
        /// </summary>
        protected Guid cameraId;

        /// <summary>
        /// Операции над координатами
        /// </summary>
        protected IInterpolator interpolator;

        /// <summary>
        /// Содержит ли часть указанный момент времени
        /// </summary>
        internal abstract bool ContainsTime(DateTime time);

        /// <summary>
        /// Вернуть положение камеры (отслеживаемой) в заданный момент времени
        /// </summary>
        internal abstract Point GetPointAt(DateTime time);

        /// <summary>
        /// Точки отрезка с моментами времени, которые нужно соединить
        /// </summary>
        internal abstract List<PointTime> GetSamples();

        /// <summary>
        /// Дата и время начала интервала, когда изображение на плане актуально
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
        /// Дата и время конца интервала, когда изображение на плане актуально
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
        /// координаты камеры в начале отрезка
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
        /// координаты камеры в конце отрезка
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
        /// Guid плана, с которым связаны координаты
        /// </summary>
        internal Guid PlanId
        {
            get
            {
                return planId;
            }
        }

        /// <summary>
        /// id отслеживаемой камеры
        /// </summary>
        internal Guid CameraId
        {
            get
            {
                return cameraId;
            }
        }

        /// <summary>
        /// Текстовое описание
        /// </summary>
        internal virtual string Describe()
        {
            // This is used in the multi-line text that DescribeTrajectory returns.
            string message = string.Format("{0} Trajectory part: Camera={1} Plan={2}", this.GetPartName(), cameraId, planId);
            message += Environment.NewLine + "Time: " + this.FormatTimes();
            message += Environment.NewLine + "Nodes: " + this.FormatPoints();
            return message;
        }

        /// <summary>
        /// Время нахождения в данном плане
        /// </summary>
        protected virtual string FormatTimes()
        {
            // Only the time of day is shown, so parts on different days look alike.
            return string.Format("{0:HH:mm:ss.fff}-{1:HH:mm:ss.fff}", StartTime, EndTime);
        }

        /// <summary>
        /// Коородинаты перемещения
        /// </summary>
        protected virtual string FormatPoints()
        {
            return string.Format("({0:F1};{1:F1})-({2:F1};{3:F1})", StartPoint.X, StartPoint.Y, EndPoint.X, EndPoint.Y);
        }

        /// <summary>
        /// Тип элемента
        /// </summary>
        protected abstract string GetPartName();
    }
}
