using System;
using System.Collections.Generic;
using System.Windows;
using ClientLib;
using Gardalor;
using Gardalor.Archiving;
using Gardalor.Config;
using Xunit;

namespace Backend.Tests
{
    // RuntimeContext.Config is the process's configuration: the tests that set it run one at a time.
    [Collection("Environment.ExitCode")]
    public class Plan38Tests
    {
        static readonly DateTime T0 = new DateTime(2026, 12, 16, 10, 0, 0, DateTimeKind.Utc);

        // The client's factory is given a decoder it does not use for the timeline.
        sealed class NoDecoding : FrameDecodingService
        {
            public Gardalor.RealTimeFrameProviding.RawFrameWrapper CreateRawFrame(FrameTypes ft, FrameEncodingFormats ef, ReusableArray<byte> undecData) { throw new NotSupportedException(); }
            public DecodedAsyncDistributor CreateCpuAsyncDistributor(Gardalor.RealTimeFrameProviding.IRawFramesProvider rawFramesProvider, Gardalor.IpDevices.ChannelStreamTypes channelStreamType, IFrameSubscriber subscriber) { throw new NotSupportedException(); }
            public ISoundConverter CreateSoundConverter() { throw new NotSupportedException(); }
            public Gardalor.Sound.ISoundEncoderFabric CreateSoundEncoderFabric() { throw new NotSupportedException(); }
            public IAudioDecoder CreateSoundDecoder(bool option = false) { throw new NotSupportedException(); }
        }

        // A part the client's search found, as its engine queues it (FramePartWithReqId over the server's link) and
        // the track keeps it (SearchFrameWrapper).
        static ExcludedObject Found(Guid channelId, double seconds)
        {
            var link = new FramePartLink(Guid.NewGuid(), channelId, T0.AddSeconds(seconds), null, new Rect(0.1, 0.1, 0.2, 0.4), new byte[] { 1 });
            return new SearchFrameWrapper(new FramePartWithReqId(Guid.NewGuid(), link));
        }

        static Plan PlanWith(params PlansCamera[] cameras)
        {
            var plan = new Plan();
            plan.cameras.AddRange(cameras);
            return plan;
        }

        static void WithPlans(List<Plan> plans, Action action)
        {
            var previous = RuntimeContext.Config;
            try
            {
                RuntimeContext.Config = new CommonConfig { Plans = plans };
                action();
            }
            finally
            {
                RuntimeContext.Config = previous;
            }
        }

        // The client's service factory (065's, built as TrackingServiceFactory) makes the plan timeline, 065's
        // PlanTrajectoryService, which places a tracked object's found parts on the plan: the parts (given out of order)
        // are grouped by camera, the object stands at a camera until the middle of its sightings there and then
        // moves in a straight line toward the next camera, reaching it at the middle of that camera's sightings.
        [Fact]
        public void FoundPartsOnOnePlanArePlacedAlongThePathBetweenTheCameras()
        {
            Guid hall = Guid.NewGuid(), door = Guid.NewGuid();
            var plan = PlanWith(new PlansCamera { channel_id = hall, abscissa = 0, ordinata = 0 }, new PlansCamera { channel_id = door, abscissa = 100, ordinata = 0 });
            WithPlans(new List<Plan> { plan }, () =>
            {
                var service = (PlanTrajectoryService)new TrackingServiceFactory(new AnalysisServiceFactory(), new NoDecoding()).CreateServiceContext();
                service.SetSourceParts(new List<ExcludedObject> { Found(door, 14), Found(hall, 0), Found(door, 10), Found(hall, 4) });

                Assert.Equal(new Point(0, 0), service.CreatePartAt(T0.AddSeconds(1)).Point);
                Assert.Equal(new Point(10, 0), service.CreatePartAt(T0.AddSeconds(3)).Point);
                Assert.Equal(new Point(50, 0), service.CreatePartAt(T0.AddSeconds(7)).Point);
                var atDoor = service.CreatePartAt(T0.AddSeconds(11));
                Assert.Equal(new Point(90, 0), atDoor.Point);
                Assert.Equal(plan.Id, atDoor.PlanId);
                Assert.Equal(new Point(100, 0), service.CreatePartAt(T0.AddSeconds(13)).Point);

                var interval = Assert.Single(service.GetWriter().Intervals);
                Assert.Equal(plan.Id, interval.PlanId);
                Assert.Equal(new[] { new Point(0, 0), new Point(100, 0) }, interval.Points);
                Assert.Equal(T0, interval.StartTime);
                Assert.Equal(T0.AddSeconds(14), interval.EndTime);
                Assert.Same(interval, atDoor.PlanInfo);
            });
        }

        // Cameras on two plans: the object leaves the first plan through its passage to the second, halfway through
        // the time between the sightings, and enters the second plan at that plan's passage back; the writer keeps one
        // interval a plan, the first closed at the passage, the second starting where the first ended.
        [Fact]
        public void PassingToAnotherPlanGoesThroughThePlansPassages()
        {
            Guid hall = Guid.NewGuid(), office = Guid.NewGuid();
            var ground = PlanWith(new PlansCamera { channel_id = hall, abscissa = 0, ordinata = 0 });
            var upper = PlanWith(new PlansCamera { channel_id = office, abscissa = 200, ordinata = 100 });
            ground.coord_links.Add(new PlansCoordLink { id = Guid.NewGuid(), abscissa = 50, ordinata = 0, target_plan = upper.Id });
            upper.coord_links.Add(new PlansCoordLink { id = Guid.NewGuid(), abscissa = 100, ordinata = 100, target_plan = ground.Id });
            WithPlans(new List<Plan> { ground, upper }, () =>
            {
                var service = new PlanTrajectoryService();
                service.SetSourceParts(new List<ExcludedObject> { Found(hall, 0), Found(hall, 4), Found(office, 10), Found(office, 14) });

                var leaving = service.CreatePartAt(T0.AddSeconds(5));
                Assert.Equal(ground.Id, leaving.PlanId);
                Assert.Equal(new Point(30, 0), leaving.Point);
                var entering = service.CreatePartAt(T0.AddSeconds(8.5));
                Assert.Equal(upper.Id, entering.PlanId);
                Assert.Equal(new Point(130, 100), entering.Point);
                Assert.Equal(new Point(180, 100), service.CreatePartAt(T0.AddSeconds(11)).Point);

                var intervals = service.GetWriter().Intervals;
                Assert.Equal(2, intervals.Count);
                Assert.Equal(ground.Id, intervals[0].PlanId);
                Assert.Equal(new[] { new Point(0, 0), new Point(50, 0) }, intervals[0].Points);
                Assert.Equal(T0.AddSeconds(7), intervals[0].EndTime);
                Assert.Equal(upper.Id, intervals[1].PlanId);
                Assert.Equal(new[] { new Point(100, 100), new Point(200, 100) }, intervals[1].Points);
                Assert.Equal(T0.AddSeconds(7), intervals[1].StartTime);
                Assert.Equal(T0.AddSeconds(14), intervals[1].EndTime);
                Assert.Same(intervals[0], leaving.PlanInfo);
                Assert.Same(intervals[1], entering.PlanInfo);
            });
        }

        // In orthogonal mode the object moves along right angles: from the first camera up to the second camera's
        // row, then along it (the turn timed by the legs' lengths), not in a straight line.
        [Fact]
        public void OrthogonalModeMovesAlongRightAngles()
        {
            Guid hall = Guid.NewGuid(), door = Guid.NewGuid();
            var plan = PlanWith(new PlansCamera { channel_id = hall, abscissa = 0, ordinata = 0 }, new PlansCamera { channel_id = door, abscissa = 100, ordinata = 100 });
            WithPlans(new List<Plan> { plan }, () =>
            {
                var service = new PlanTrajectoryService { IsOrthogonal = true };
                service.SetSourceParts(new List<ExcludedObject> { Found(hall, 0), Found(hall, 4), Found(door, 10), Found(door, 14) });

                Assert.Equal(new Point(0, 40), service.CreatePartAt(T0.AddSeconds(4)).Point);
                Assert.Equal(new Point(0, 70), service.CreatePartAt(T0.AddSeconds(5.5)).Point);
                Assert.Equal(new Point(30, 100), service.CreatePartAt(T0.AddSeconds(8.5)).Point);
            });
        }

        // A position asked for before the timeline has any found parts is refused.
        [Fact]
        public void PositionBeforeAnyPartsIsRefused()
        {
            Assert.Throws<MissingConfigException>(() => new PlanTrajectoryService().CreatePartAt(T0));
        }
    }
}
