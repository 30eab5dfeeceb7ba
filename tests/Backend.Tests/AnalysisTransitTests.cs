using System;
using System.Collections.Generic;
using Gardalor.Config;
using Xunit;

namespace Backend.Tests
{
    // The cross-camera model of the plans (CameraTransitModel): walking times between cameras, over stairs to other floors,
    // and the earliest arrival at each camera from a person's sightings.
    public class AnalysisTransitTests
    {
        private static readonly Guid Hall1 = Guid.NewGuid(), Hall2 = Guid.NewGuid(), Yard = Guid.NewGuid();

        // Two floors: on the first, two cameras 50 units apart and a staircase 30 units from the first camera; the
        // staircase takes half a minute and arrives 10 units from the second floor's camera.
        private static List<Plan> TwoFloors()
        {
            var first = new Plan { ScaleFactor = 1 };
            var second = new Plan { ScaleFactor = 1 };
            var up = new PlansCoordLink { id = Guid.NewGuid(), abscissa = 30, ordinata = 0, target_plan = second.Id };
            var down = new PlansCoordLink { id = Guid.NewGuid(), abscissa = 0, ordinata = 0, target_plan = first.Id, id2 = up.id, distance = 0.5 };
            up.id2 = down.id;
            first.cameras.Add(new PlansCamera { channel_id = Hall1, abscissa = 0, ordinata = 0 });
            first.cameras.Add(new PlansCamera { channel_id = Hall2, abscissa = 30, ordinata = 40 });
            first.coord_links.Add(up);
            second.cameras.Add(new PlansCamera { channel_id = Yard, abscissa = 0, ordinata = 10 });
            second.coord_links.Add(down);
            return new List<Plan> { first, second };
        }

        // The cross-camera model of the plans: a walk from the first camera takes 12.5 s to the camera on the same
        // floor (50 units at 4 units a second) and 40 s to the other floor's (7.5 s to the stairs, 30 s on them, 2.5 s on).
        [Fact]
        public void TravelTimesRunOverTheStairsToTheOtherFloor()
        {
            IAnalysisProvider model = new CameraTransitModel();
            model.Initialize(TwoFloors());

            SortedList<Guid, TimeSpan> times = model.GetTravelTimes(Hall1, DateTime.Now);

            Assert.Equal(TimeSpan.Zero, times[Hall1]);
            Assert.Equal(12.5, times[Hall2].TotalSeconds, 6);
            Assert.Equal(40, times[Yard].TotalSeconds, 6);
        }

        // Someone seen at two cameras arrives at each camera at the earliest time one of the sightings allows (of a
        // camera seen twice, its latest sighting counts); a channel on no plan passes through unchanged.
        [Fact]
        public void ArrivalsComeFromTheEarliestReachingSighting()
        {
            IAnalysisProvider model = new CameraTransitModel();
            model.Initialize(TwoFloors());
            var noon = new DateTime(2026, 1, 1, 12, 0, 0);
            Guid street = Guid.NewGuid();

            SortedList<Guid, DateTime> arrivals = model.PropagateArrivals(new List<Tuple<Guid, DateTime>>
            {
                Tuple.Create(Hall1, noon.AddMinutes(-5)),
                Tuple.Create(Hall1, noon),
                Tuple.Create(Yard, noon.AddSeconds(10)),
                Tuple.Create(street, noon)
            });

            Assert.Equal(noon, arrivals[Hall1]);
            Assert.Equal(noon.AddSeconds(12.5), arrivals[Hall2]);
            Assert.Equal(noon.AddSeconds(10), arrivals[Yard]);
            Assert.Equal(noon, arrivals[street]);
        }
    }
}
