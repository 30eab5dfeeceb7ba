using Gardalor.Archiving;
using Gardalor.Config;
using MacroscopSDK;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;

namespace ClientLib
{
    /// <summary>
    /// Планы помещения, в которых отображается местонахождение человека (Версия 2)
    /// </summary>
    public class PlanTrajectoryService : IServiceContext
    {
        /// <summary>
        /// Узлы дерева, описывающие перемещение человека
        /// </summary>
        private List<ExcludedObject> sourceParts;
        /// <summary>
        /// Плоская структура для отображения. Описывает перемещение объекта в 2D, внутри одного плана.
        /// </summary>
        private Trajectory trajectory;
        /// <summary>
        /// Сведения об интервалах, когда человек был на плане, и где был
        /// </summary>
        private PlanTrackWriter writer;
        /// <summary>
        /// Chosen by IsOrthogonal and handed to every segment built, so segments keep the
        /// interpolator that was current when they were built.
        /// </summary>
        private IInterpolator interpolator;
        private bool isOrthogonal;

        /// <summary>
        /// Установить информацию о перемещениях
        /// </summary>
        /// <param name="nodes">список из узлов дерева перемещений</param>
        public void SetSourceParts(List<ExcludedObject> nodes)
        {
            // Copies the list so later changes to the caller's list do not alter the stored
            // sightings.
            sourceParts = new List<ExcludedObject>(nodes.ToArray());
            // The interpolator is created before building, because every segment captures the
            // current instance.
            interpolator = CreateInterpolator();
            BuildTrajectory();
        }

        public PlanTrackWriter GetWriter()
        {
            return writer;
        }

        /// <summary>
        /// Вернуть информацию о том, где был человек на момент указанного времени - информация по плану
        /// </summary>
        /// <param name="time">момент времени</param>
        public LinkedTrajectoryPart CreatePartAt(DateTime time)
        {
            // Both are null until SetSourceParts has run, so calling this earlier throws.
            if (trajectory == null || writer == null)
            {
                throw new MissingConfigException();
            }
            LinkedTrajectoryPart part = trajectory.GetPointAt(time);
            // The plan is looked up separately from the segment, through the per-plan intervals
            // kept by the writer.
            part.PlanInfo = writer.GetPlanInfoAt(time);
            return part;
        }

        /// <summary>
        /// Использовать ортогональную интерполяцию перемещения
        /// </summary>
        public bool IsOrthogonal
        {
            get
            {
                return isOrthogonal;
            }
            set
            {
                if (value != isOrthogonal)
                {
                    isOrthogonal = value;
                    // The segments and the writer are rebuilt so that they use the new interpolator.
                    interpolator = CreateInterpolator();
                    if (sourceParts != null)
                    {
                        BuildTrajectory();
                    }
                }
            }
        }

        /// <summary>
        /// Сформировать из развернуто описания сокращенное (слияние узлов)
        /// Сокращенное будет использоваться для расчета привязки к плану.
        /// </summary>
        private List<ChannelTrack> MergeTracks(List<ExcludedObject> source)
        {
            // Sorts a copy so the caller's list order is left untouched.
            List<ExcludedObject> sorted = new List<ExcludedObject>(source);
            List<ChannelTrack> nodes = new List<ChannelTrack>();
            if (sorted.Count > 0)
            {
                // Sightings are ordered by time. Equal times keep no guaranteed order, because
                // List.Sort is not stable.
                sorted.Sort(delegate (ExcludedObject x, ExcludedObject y)
                {
                    return x.GetTime().CompareTo(y.GetTime());
                });
                ChannelTrack track = new ChannelTrack(sorted[0].GetChannelId());
                track.Frames.Add(sorted[0]);
                nodes.Add(track);

                // A new track starts whenever the camera changes, so a camera seen again later
                // gets a second track. For example, A,A,B,A gives three tracks: A(2), B, A.
                for (int count = sorted.Count, i = 1; i < count; i++)
                {
                    ExcludedObject item = sorted[i];
                    if (item.GetChannelId() == track.ChannelId) // Если это та же камера
                    {
                        track.Frames.Add(item);
                    }
                    else
                    {
                        track = new ChannelTrack(item.GetChannelId());
                        track.Frames.Add(item);
                        nodes.Add(track);
                    }
                }
            }
            return nodes;
        }

        /// <summary>
        /// Есть ли в конфигурации сервера ПланыПомещения с которыми можно поработать?
        /// </summary>
        private bool HasPlans()
        {
            List<Plan> plans = null;
            if (RuntimeContext.Config != null)
            {
                plans = RuntimeContext.Config.Plans;
            }
            // Both a missing config and an empty plan list count as "no plans".
            return (plans != null && plans.Count > 0);
        }

        /// <summary>
        /// Вернуть координаты камеры на плане
        /// </summary>
        /// <param name="plan">исследуемый план </param>
        /// <param name="cameraGuid">guid камеры</param>
        /// <param name="cameraPlan">план куда ведет ссылка от камеры. Таких ссылок может быть несколько - на разные планы. Нужна только одна, если камера расположена на этом плане.</param>
        private Point GetCameraPosition(Plan plan, Guid cameraGuid, Plan cameraPlan)
        {
            // With no plan the origin is returned, so callers get (0,0) instead of a failure.
            if (plan == null)
            {
                return new Point(0, 0);
            }
            PlansCamera pcamera = plan.GetCameraById(cameraGuid);
            if (pcamera != null)
            {
                double absc = pcamera.abscissa;
                double ordin = pcamera.ordinata;
                return new Point(absc, ordin);
            }
            // Если данная камера не на плане, то вернем координаты ссылки на план
            PlansCoordLink plink = GetPlanLink(plan, cameraPlan);
            if (plink != null)
            {
                double absc = plink.abscissa;
                double ordin = plink.ordinata;
                return new Point(absc, ordin);
            }
            // If there is neither a camera nor a link, the point falls back to the origin.
            return new Point(0, 0);
        }

        /// <summary>
        /// Вернет план, к которому привязан узел.
        /// </summary>
        /// <param name="node"></param>
        private Plan GetNodePlan(ChannelTrack node)
        {
            if (node == null)
            {
                return null;
            }
            var planList = new List<Plan>();
            if (RuntimeContext.Config != null)
            {
                planList = RuntimeContext.Config.Plans;
            }
            if (planList == null || planList.Count == 0)
            {
                return null;
            }
            // The first plan that contains the camera wins, so a camera placed on several plans is
            // always tied to the earliest one in the list.
            return planList.Find(x => x.GetCameraById(node.ChannelId) != null);
        }

        /// <summary>
        /// Метод для добавления в плоское представление на 2D выходят "вырожденные" прослойки, по сути состоящий из одного рабочего интервала.
        /// Такие прослойки возникают, если в сердцевине интервала перемещения, где всего две камеры, ничего не происходит.
        /// </summary>
        /// <param name="node">узел, поведение которого нужно проанализировать, и добавить в коллекцию изображений</param>
        private void AddSingleTrack(ChannelTrack node)
        {
            // A node whose camera is on no plan adds no segment at all.
            Gardalor.Config.Plan plan = GetNodePlan(node);
            if (plan == null)
            {
                return;
            }
            Point position = this.GetCameraPosition(plan, node.ChannelId, plan);
            // The start, end and centre points are all the camera position, so the object stays
            // put for the whole track. The middle time is set to EndTime.
            TrajectoryPart part = new CameraTrajectorySegment(node.StartTime, node.EndTime, node.EndTime, position, position, position, plan.Id, node.ChannelId, interpolator);
            trajectory.Segments.Add(part);
        }

        /// <summary>
        /// Метод для добавления в плоское представление на 2D
        /// </summary>
        /// <param name="node">узел, поведение которого нужно проанализировать, и добавить в коллекцию изображений</param>
        private void AddTrack(ChannelTrack previousNode, ChannelTrack node, ChannelTrack nextNode)
        {
            Gardalor.Config.Plan roomPlan = GetNodePlan(node);
            Guid focusPlanId = Guid.Empty;
            if (roomPlan != null)
            {
                focusPlanId = roomPlan.Id;
            }
            // When roomPlan is null this returns the origin.
            Point centrePartCameraPoint = this.GetCameraPosition(roomPlan, node.ChannelId, roomPlan);
            // Вернем план, куда переводит камера из предшествующей точки
            Plan backPlan = GetNodePlan(previousNode);
            Plan aheadPlan = GetNodePlan(nextNode);
            // По умолчанию возьмем моменты времени
            DateTime startPartTime = node.StartTime;
            DateTime endPartTime = node.EndTime;
            DateTime middlePartTime = node.MiddleTime; // точка, куда смещается активная камера

            Point backPartCameraPoint = centrePartCameraPoint;
            Point aheadPartCameraPoint = centrePartCameraPoint;

            // Change times default to the track start, so a missing neighbour leaves them at
            // StartTime.
            DateTime backChangeTime = startPartTime;
            DateTime aheadPartTime = startPartTime;
            DateTime aheadChangeTime = startPartTime;

            if (previousNode != null)
            {
                backPartCameraPoint = this.GetCameraPosition(roomPlan, previousNode.ChannelId, backPlan);
                // Plans are compared by reference, which relies on config returning the same Plan
                // instances.
                if (!ReferenceEquals(backPlan, roomPlan)) // если камера ведет на другой план.
                {
                    // On a plan change the hand-off is halfway through the gap, measured back from
                    // this node's start.
                    backChangeTime = GetTransitionTimeBackward(previousNode, node);
                }
                else
                {
                    // On the same plan the movement runs from the previous camera's middle time.
                    backChangeTime = previousNode.MiddleTime;
                }
            }
            else
            {
                // With no previous node, backPlan is treated as this plan so that the camera
                // segment is still built.
                backPlan = roomPlan;
            }

            if (nextNode != null)
            {
                aheadPartCameraPoint = this.GetCameraPosition(roomPlan, nextNode.ChannelId, aheadPlan);
                if (ReferenceEquals(aheadPlan, roomPlan))
                {
                    aheadChangeTime = nextNode.StartTime;
                    aheadPartTime = nextNode.MiddleTime;
                }
                else
                {
                    aheadChangeTime = GetTransitionTimeForward(node, nextNode);
                    aheadPartTime = aheadChangeTime;
                }
            }
            else
            {
                aheadPlan = roomPlan;
            }

            // This is the entry point at StartTime on the line from the previous camera toward
            // this camera's middle time.
            Point changeCameraPoint1 = previousNode == null ? centrePartCameraPoint : interpolator.Interpolate(centrePartCameraPoint, backPartCameraPoint, middlePartTime, backChangeTime, startPartTime);

            // Точка смещения к следующей камере в конце отрезка
            Point changeCameraPoint2 = nextNode == null ? centrePartCameraPoint : interpolator.Interpolate(centrePartCameraPoint, aheadPartCameraPoint, middlePartTime, aheadPartTime, endPartTime);
            // An incoming transition segment is added only when a known previous plan differs from
            // this one. It runs from the neighbour's link point to the entry point.
            if (previousNode != null && !ReferenceEquals(backPlan, roomPlan) && roomPlan != null && backPlan != null)
            {
                TrajectoryPart backTransition = new InterCameraTrajectorySegment(backChangeTime, startPartTime, backPartCameraPoint, changeCameraPoint1, roomPlan.Id, interpolator);
                trajectory.Segments.Add(backTransition);
            }
            if (aheadPlan != null && backPlan != null)
            {
                TrajectoryPart cameraPart = new CameraTrajectorySegment(startPartTime, endPartTime, middlePartTime, changeCameraPoint1, changeCameraPoint2, centrePartCameraPoint, focusPlanId, node.ChannelId, interpolator);
                trajectory.Segments.Add(cameraPart);
            }
            else
            {
                // The next plan is unknown here, so the track ends at the camera centre and stays
                // there after the middle time.
                if (backPlan != null)
                {
                    TrajectoryPart firstHalf = new CameraTrajectorySegment(startPartTime, middlePartTime, middlePartTime, changeCameraPoint1, centrePartCameraPoint, centrePartCameraPoint, focusPlanId, node.ChannelId, interpolator);
                    TrajectoryPart secondHalf = new CameraTrajectorySegment(middlePartTime, endPartTime, middlePartTime, centrePartCameraPoint, centrePartCameraPoint, centrePartCameraPoint, focusPlanId, node.ChannelId, interpolator);
                    trajectory.Segments.Add(firstHalf);
                    trajectory.Segments.Add(secondHalf);
                }
                else
                {
                    TrajectoryPart cameraPart = new CameraTrajectorySegment(startPartTime, endPartTime, middlePartTime, centrePartCameraPoint, centrePartCameraPoint, centrePartCameraPoint, focusPlanId, node.ChannelId, interpolator);
                    trajectory.Segments.Add(cameraPart);
                }
            }

            if (nextNode != null)
            {
                // This is the position at the hand-off time. On the same plan that is the next
                // track's start time.
                Point aheadChangePoint = interpolator.Interpolate(centrePartCameraPoint, aheadPartCameraPoint, middlePartTime, aheadPartTime, aheadChangeTime);
                TrajectoryPart aheadTransition;
                if (aheadPlan != null)
                {
                    aheadTransition = new InterCameraTrajectorySegment(endPartTime, aheadChangeTime, changeCameraPoint2, aheadChangePoint, focusPlanId, interpolator);
                }
                else
                {
                    // If the next camera is on no plan, the transition gets an empty plan id,
                    // which closes the current plan interval in BuildWriter.
                    aheadTransition = new InterCameraTrajectorySegment(endPartTime, aheadChangeTime, changeCameraPoint2, aheadChangePoint, System.Guid.Empty, interpolator);
                }
                trajectory.Segments.Add(aheadTransition);
            }
        }

        /// <summary>
        /// Вернет момент смещения - середину промежутка между узлами, отсчитанную от конца первого
        /// </summary>
        /// <param name="first">первый узел</param>
        /// <param name="last">последний узел</param>
        private static DateTime GetTransitionTimeForward(ChannelTrack first, ChannelTrack last)
        {
            // For example, an end at 10:00:00 and a next start at 10:00:10 give 10:00:05.
            // Overlapping tracks give a point before the end.
            return first.EndTime + TimeSpan.FromMilliseconds((last.StartTime - first.EndTime).TotalMilliseconds / 2);
        }

        /// <summary>
        /// Вернет момент смещения - середину промежутка между узлами, отсчитанную от начала последнего
        /// </summary>
        /// <param name="first">первый узел</param>
        /// <param name="last">последний узел</param>
        private static DateTime GetTransitionTimeBackward(ChannelTrack first, ChannelTrack last)
        {
            // This gives the same midpoint as the forward version, computed from the later node's
            // start.
            return last.StartTime - TimeSpan.FromMilliseconds((last.StartTime - first.EndTime).TotalMilliseconds / 2);
        }

        private Gardalor.Config.PlansCoordLink GetPlanLink(Gardalor.Config.Plan plan, Gardalor.Config.Plan otherPlan)
        {
            if (plan == null || plan.coord_links == null || otherPlan == null || otherPlan.coord_links == null)
            {
                return null;
            }
            foreach (PlansCoordLink pcl in plan.coord_links)
            {
                if (pcl.target_plan == otherPlan.Id)
                {
                    return pcl;
                }
            }
            // If no link targets otherPlan, the first link of the plan is used.
            if (plan.coord_links.Count > 0)
            {
                return plan.coord_links[0];
            }
            return null;
        }

        /// <summary>
        /// Построить архитектуру прослоек, в которых отображается положение объекта
        /// </summary>
        private void BuildSegments(List<ChannelTrack> nodes)
        {
            trajectory = new Trajectory();
            // A fresh Trajectory is created even when there is nothing to build, so the writer
            // sees zero segments and not null.
            if (nodes.Count == 0)
            {
                return;
            }
            if (!HasPlans())
            {
                return;
            }
            for (int count = nodes.Count, i = 0; i < count; i++)
            {
                ChannelTrack node = nodes[i];
                ChannelTrack previousNode = null;
                if (i > 0)
                {
                    previousNode = nodes[i - 1];
                }
                ChannelTrack nextNode = null;
                if (i < count - 1)
                {
                    nextNode = nodes[i + 1];
                }

                // A lone track has no neighbours to interpolate toward.
                if (previousNode == null && nextNode == null)
                {
                    AddSingleTrack(node);
                }
                else
                {
                    AddTrack(previousNode, node, nextNode);
                }
            }
        }

        /// <summary>
        /// Развернутое представление трансформировать в плоское
        /// </summary>
        private void BuildTrajectory()
        {
            List<ChannelTrack> nodes = MergeTracks(sourceParts);
            // Построить архитектуру прослоек
            this.BuildSegments(nodes);
            // The writer depends on the segments, so it must be built after them.
            this.BuildWriter();
        }

        private IInterpolator CreateInterpolator()
        {
            if (isOrthogonal)
            {
                // Orthogonal mode moves along right angles; otherwise the path is a straight line.
                return new CurvedPointInterpolator();
            }
            else
            {
                return new LinearPointInterpolator();
            }
        }

        private void BuildWriter()
        {
            writer = new PlanTrackWriter();
            // With no segments the writer stays empty, and later lookups by time find no plan.
            if (trajectory.Segments.Count == 0)
            {
                return;
            }
            // Consecutive segments with the same plan id are joined into one interval. A plan
            // change closes the interval at the last end time.
            Guid currRoomPlanId = trajectory.Segments[0].PlanId;
            DateTime currStartTime = trajectory.Segments[0].StartTime;
            DateTime currEndTime = currStartTime;
            List<Point> coords = new List<Point>();
            Point currPoint = new Point(0, 0);
            Point lastPoint = new Point(0, 0);

            for (int i = 0; i < trajectory.Segments.Count; i++)
            {
                TrajectoryPart part = trajectory.Segments[i];
                List<PointTime> samples = part.GetSamples();
                if (part.PlanId == currRoomPlanId)
                {
                    foreach (PointTime sample in samples)
                    {
                        // Skips repeating the same point twice in a row.
                        if (coords.Count == 0 || (coords.Count > 0 && coords[coords.Count - 1] != sample.Point))
                        {
                            coords.Add(sample.Point);
                        }
                    }
                    currEndTime = part.EndTime;
                    currPoint = part.EndPoint;
                }
                else
                {
                    // The current point is added when it differs from the origin, since lastPoint
                    // never changes from (0,0).
                    if (currPoint != lastPoint)
                    {
                        coords.Add(currPoint);
                    }
                    writer.AddInterval(currRoomPlanId, coords, currStartTime, currEndTime);
                    // The next interval starts where the previous one ended, so intervals are
                    // contiguous.
                    currStartTime = currEndTime;
                    coords.Clear();
                    coords.Add(part.StartPoint);
                    foreach (PointTime sample in samples)
                    {
                        coords.Add(sample.Point);
                    }
                    currEndTime = part.EndTime;
                    currPoint = part.EndPoint;
                    currRoomPlanId = part.PlanId;
                }
            }
            // Closes the last open interval.
            writer.AddInterval(currRoomPlanId, coords, currStartTime, currEndTime);
        }

        /// <summary>
        /// План перемещений отдельного объекта - детальное описание до каждой прослойки
        /// </summary>
        public string DescribeTrajectory()
        {
            if (trajectory != null)
            {
                return trajectory.GetDescription();
            }
            return "NULL";
        }
    }
}
