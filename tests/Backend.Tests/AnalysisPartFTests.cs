using System;
using System.Collections.Generic;
using System.Linq;
using Gardalor.Archiving.InteractiveSearch;
using Xunit;

namespace Backend.Tests
{
    public class AnalysisPartFTests
    {
        private static readonly DateTime Start = new DateTime(2026, 1, 1, 12, 0, 0);

        private static MacroscopIndex Person(double[] top, double[] legs)
        {
            var person = new Gardalor.Analysis.ObjectIndexing.HumanIndex();
            person.Parts.Add(new ClusterStatistics(0.5, 0.3, top[0], top[1], top[2], 0.6, 2));
            person.Parts.Add(new ClusterStatistics(0.5, 0.8, legs[0], legs[1], legs[2], 0.4, 3));
            return new MacroscopIndex(true) { Pattern = person };
        }

        private static IndexatorPattern Seen(MacroscopIndex index, int second)
        {
            return new IndexatorPattern(index.SerializeWithId()) { ChannelId = Guid.Empty, TimeStamp = Start.AddSeconds(second) };
        }

        private static bool IsRedTop(AbstractIndex index)
        {
            var top = ((MacroscopIndex)index).Pattern.Parts[0];
            return top.MeanRed > top.MeanGreen;
        }

        // Cross-camera matching picks the examples a search compares against: eight sightings of two differently
        // dressed people (the stored index bytes read back by the index serializer) are grouped, and the chosen
        // representatives cover both people.
        [Fact]
        public void RepresentativesCoverBothDressedPeople()
        {
            IndexSerializer.GetInstance().Register(typeof(MacroscopIndex));
            var patterns = new List<IndexatorPattern>();
            for (int i = 0; i < 4; i++)
            {
                patterns.Add(Seen(Person(new double[] { 200 - i * 5, 30, 30 }, new double[] { 20, 30, 180 + i * 5 }), i));
                patterns.Add(Seen(Person(new double[] { 30, 200 - i * 5, 30 }, new double[] { 128 + i * 5, 128, 128 }), 10 + i));
            }

            List<AbstractIndex> chosen = null;
            new IndexSelector().SelectRepresentativeIndexes(patterns, ref chosen);

            Assert.NotNull(chosen);
            Assert.Contains(chosen, IsRedTop);
            Assert.Contains(chosen, x => !IsRedTop(x));
        }
    }
}
