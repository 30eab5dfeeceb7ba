using System;
using System.Collections.Generic;
using System.Diagnostics;
using Gardalor.Analysis.SearchStructures;
using Xunit;

namespace Backend.Tests
{
    [Collection("SearchIndexFacade")] // the search index is one static structure, which Search78Tests fills through the server too
    public class SearchTests
    {
        private static MacroscopIndex Person(double[] top, double[] legs)
        {
            var person = new Gardalor.Analysis.ObjectIndexing.HumanIndex();
            person.Parts.Add(new ClusterStatistics(0.5, 0.3, top[0], top[1], top[2], 0.6, 2));
            person.Parts.Add(new ClusterStatistics(0.5, 0.8, legs[0], legs[1], legs[2], 0.4, 3));
            return new MacroscopIndex(true) { Pattern = person };
        }

        // The quick search index: a channel's builder takes the people it is given into the shared SASH structure on
        // its own thread and hands back each one's place in it; a search for a like-dressed person finds the person in
        // the red top and blue trousers, not the one in the green top and grey trousers.
        [Fact]
        public void ChannelIndexFindsTheLikeDressedPerson()
        {
            SearchIndexFacade.Initialize(new QuickIndexingParams<MacroscopIndex>
            {
                UniqueStructure = true,
                Comparer = new DrawableObjectComparer(),
                StructureType = IndexateStructureType.Sash
            });
            Guid channel = Guid.NewGuid();
            IObjectIndexQueue builder = SearchIndexFacade.GetIndexBuilder(channel);
            Guid red = Guid.NewGuid(), green = Guid.NewGuid();
            builder.PushObject(Person(new double[] { 200, 30, 30 }, new double[] { 20, 30, 180 }), red, DateTime.UtcNow, channel);
            builder.PushObject(Person(new double[] { 30, 200, 30 }, new double[] { 128, 128, 128 }), green, DateTime.UtcNow, channel);

            var places = new Dictionary<Guid, List<int>>();
            var clock = Stopwatch.StartNew();
            while (places.Count < 2 && clock.ElapsedMilliseconds < 5000)
            {
                List<int> indexes = null;
                Guid id = Guid.Empty, from = Guid.Empty;
                DateTime time = DateTime.MinValue;
                if (builder.TryGetIndexes(ref indexes, ref id, ref time, ref from))
                    places[id] = indexes;
                else
                    System.Threading.Thread.Sleep(20);
            }
            Assert.Equal(2, places.Count);

            List<int> found = SearchIndexFacade.GetIndexSearcher().FindSimilarObjectsIndexes(
                Person(new double[] { 190, 40, 35 }, new double[] { 25, 35, 170 }), new List<Guid> { channel });
            Assert.Contains(places[red][0], found);
            Assert.DoesNotContain(places[green][0], found);
        }
    }
}
