using System;
using System.Collections.Generic;
using System.Linq;
using Gardalor.Analysis;
using Gardalor.Archiving.InteractiveSearch;
using Gardalor.Config;
using InteractiveSearch.Common;
using InteractiveSearch.Common.Indexes;
using Xunit;

namespace Backend.Tests
{
    public class InteractiveSearchTests
    {
        // The server's plug-in host loads the interactive search (088); its index (McIndex over a PersonIndex) is
        // found by an example whose embedding lies near the person's, and by drawn clothes of the same colours.
        [Fact]
        public void ServerRegistersTheSearchIndexAndAStoredPersonIsFoundByExample()
        {
            var host = PluginFactory.GetDeviceRegistry();
            Assert.Contains(host.Plugins, p => p.Name == "InteractiveSearch.Common");

            var clothes = new List<ObjectColor> { new ObjectColor(0.8f, 0.1f, 0.1f), new ObjectColor(0.1f, 0.1f, 0.6f) };
            var read = new McIndex(new PersonIndex(new[] { 0f, 0f, 0f }, clothes, false));
            Assert.Equal(PossibleClasses.Person, read.GetObjectClass());

            Assert.Equal(1, read.CountPatternMatches(Example(new[] { 10f, 10f, 10f }, clothes, false), out _));
            Assert.Equal(0, read.CountPatternMatches(Example(new[] { 100f, 0f, 0f }, clothes, false), out _));

            var drawn = new McIndex(new PersonIndex(new[] { 1f }, clothes, true));
            var green = clothes.Select(c => new ObjectColor(c.B, c.R, c.G)).ToList();
            Assert.Equal(1, drawn.CountPatternMatches(Example(new[] { 1f }, clothes, true), out _));
            Assert.Equal(0, drawn.CountPatternMatches(Example(new[] { 1f }, green, true), out _));
        }

        // A cross-camera search's walking times: within a plan by distance (ScaleFactor 4: one second a unit), between
        // plans only through their linked points (the link's distance 0.5 is 30 s); an object seen on one camera can be
        // on another after the shortest walk, and a camera on no plan keeps its own time.
        [Fact]
        public void WalkingTimesBetweenCamerasGoThroughThePlansLinks()
        {
            Guid cam1 = Guid.NewGuid(), cam2 = Guid.NewGuid(), cam3 = Guid.NewGuid(), elsewhere = Guid.NewGuid();
            var a = new Plan { ScaleFactor = 4 };
            var b = new Plan { ScaleFactor = 4 };
            var linkA = new PlansCoordLink { id = Guid.NewGuid(), abscissa = 0, ordinata = 10, target_plan = b.Id };
            var linkB = new PlansCoordLink { id = Guid.NewGuid(), abscissa = 0, ordinata = 0, target_plan = a.Id, id2 = linkA.id, distance = 0.5 };
            a.cameras.Add(new PlansCamera { channel_id = cam1, abscissa = 0, ordinata = 0 });
            a.cameras.Add(new PlansCamera { channel_id = cam2, abscissa = 30, ordinata = 40 });
            a.coord_links.Add(linkA);
            b.cameras.Add(new PlansCamera { channel_id = cam3, abscissa = 0, ordinata = 20 });
            b.coord_links.Add(linkB);

            ISearchSession session = new PlanRouteGraph();
            session.Initialize(new List<Plan> { a, b });
            var times = session.EstimateDurations(cam1, DateTime.UtcNow);
            Assert.Equal(TimeSpan.Zero, times[cam1]);
            Assert.Equal(50, times[cam2].TotalSeconds, 6);
            Assert.Equal(60, times[cam3].TotalSeconds, 6);

            var seen = new DateTime(2026, 5, 1, 12, 0, 0, DateTimeKind.Utc);
            var arrivals = session.BuildArrivalTimes(new List<Tuple<Guid, DateTime>>
                { Tuple.Create(cam3, seen.AddSeconds(-5)), Tuple.Create(cam3, seen), Tuple.Create(elsewhere, seen) });
            Assert.Equal(seen.AddSeconds(60), arrivals[cam1]);
            Assert.Equal(seen, arrivals[cam3]);
            Assert.Equal(seen, arrivals[elsewhere]);
        }

        private static IndexatorSearchParams Example(float[] embedding, List<ObjectColor> clothes, bool drawn)
        {
            return new IndexatorSearchParams(new McIndex(new PersonIndex(embedding, clothes, drawn)), 0);
        }
    }
}
