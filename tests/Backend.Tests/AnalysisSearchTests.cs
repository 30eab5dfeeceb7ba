using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using Gardalor;
using Gardalor.Analysis;
using Gardalor.Analysis.NeuroTracking;
using Gardalor.Archiving.InteractiveSearch;
using Gardalor.ClientServer;
using Gardalor.Config;
using Xunit;

namespace Backend.Tests
{
    // The object index search: an object's colour index stored as bytes through the index format plug-in (loaded by the
    // server's plug-in host, or built into its library), read back by its format id and found by a similar example; the
    // strong search over people's part descriptors.
    public class AnalysisSearchTests
    {
        private static ColorCluster Cluster(double x, double y, double r, double g, double b, double share)
        {
            return new ColorCluster { sx = x, sy = y, sr = r, sg = g, sb = b, sn = share, active = true };
        }

        // The index plug-in registers its format with the server's plug-in host; an object's colour index (a red top
        // over blue legs) is stored as bytes, read back by its format id, and found again by a search for a similar
        // red-over-blue example, while a green-over-grey example does not find it.
        [Fact]
        public void StoredColourIndexIsFoundAgainBySimilarExample()
        {
            new MacroscopIndex().Initialize(new ServerPluginHost(null));

            var stored = new MacroscopIndex(true);
            stored.Clusters.Add(Cluster(0.5, 0.3, 200, 30, 30, 0.6));
            stored.Clusters.Add(Cluster(0.5, 0.8, 20, 30, 180, 0.4));
            var found = (MacroscopIndex)IndexSerializer.GetInstance().Deserialize(stored.SerializeWithId());

            Assert.Equal(2, found.Clusters.Count);
            Assert.True(found.IsPrimary);

            var similar = new MacroscopIndex();
            similar.Clusters.Add(Cluster(0.5, 0.35, 190, 40, 35, 0.5));
            similar.Clusters.Add(Cluster(0.5, 0.75, 25, 35, 170, 0.5));
            var other = new MacroscopIndex();
            other.Clusters.Add(Cluster(0.5, 0.3, 30, 200, 30, 0.6));
            other.Clusters.Add(Cluster(0.5, 0.8, 128, 128, 128, 0.4));

            double value = 0;
            var search = new IndexatorSearchParams { FormatId = stored.GetFormatId(), Threshold = 0.2, SearchCondition = SearchPatternCondition.Impression };
            search.DeserializedPatternIndexes.Add(similar);
            Assert.Equal(1, found.FindMatches(search, ref value));

            search.DeserializedPatternIndexes[0] = other;
            Assert.Equal(0, found.FindMatches(search, ref value));
        }

        // A search without examples, for cars only, does not find a colour index that is no car, in a single check
        // search as in any other.
        [Fact]
        public void TypeOnlySearchDoesNotFindIndexOfOtherType()
        {
            var found = new MacroscopIndex();
            found.Clusters.Add(Cluster(0.5, 0.3, 200, 30, 30, 0.6));

            double value = 0;
            var search = new IndexatorSearchParams { Threshold = 0.2, SearchCondition = SearchPatternCondition.CheckNegativeSingle };
            search.TypeOfObjects.Add(PossibleClasses.CAR);
            Assert.Equal(0, found.FindMatches(search, ref value));
        }

        // A person whose trousers came out as two like clusters is still compared part by part: a strong search by a
        // like-dressed example finds them.
        [Fact]
        public void StrongSearchFindsPersonWithTwoLikeClustersOfOnePart()
        {
            Func<Gardalor.Analysis.ObjectIndexing.HumanIndex> person = () =>
            {
                var p = Person(new double[] { 200, 30, 30 }, new double[] { 20, 30, 180 });
                p.Parts.Add(new ClusterStatistics(0.5, 0.8, 20, 30, 180, 0.4, 3));
                return p;
            };
            var found = new MacroscopIndex { Pattern = person() };

            var search = new IndexatorSearchParams { Threshold = 0.5, StrongSearch = true, SearchCondition = SearchPatternCondition.Impression };
            search.DeserializedPatternIndexes.Add(new MacroscopIndex { Pattern = person() });
            double value = 0;
            Assert.Equal(1, found.FindMatches(search, ref value));
        }

            private static Gardalor.Analysis.ObjectIndexing.HumanIndex Person(double[] top, double[] legs)
        {
            var person = new Gardalor.Analysis.ObjectIndexing.HumanIndex();
            person.Parts.Add(new ClusterStatistics(0.5, 0.3, top[0], top[1], top[2], 0.6, 2));
            person.Parts.Add(new ClusterStatistics(0.5, 0.8, legs[0], legs[1], legs[2], 0.4, 3));
            return person;
        }

        // A strong search compares the people's part descriptors: the stored person (red top, blue legs), read back
        // from its bytes, is found by a like-dressed example and not by one in a green top and grey trousers.
        [Fact]
        public void StrongSearchFindsPersonByPartColours()
        {
            var stored = new MacroscopIndex { Pattern = Person(new double[] { 200, 30, 30 }, new double[] { 20, 30, 180 }) };
            var found = new MacroscopIndex();
            found.Pattern = ObjectIndex.CreateFromBytes(stored.Pattern.SerializeWithId());
            Assert.Equal(PossibleClasses.HUMAN, found.GetPossibleClass());

            var search = new IndexatorSearchParams { Threshold = 0.5, StrongSearch = true, SearchCondition = SearchPatternCondition.Impression };
            search.DeserializedPatternIndexes.Add(new MacroscopIndex { Pattern = Person(new double[] { 190, 40, 35 }, new double[] { 25, 35, 170 }) });
            double value = 0;
            Assert.Equal(1, found.FindMatches(search, ref value));
            Assert.True(value < 0.5);

            search.DeserializedPatternIndexes[0] = new MacroscopIndex { Pattern = Person(new double[] { 30, 200, 30 }, new double[] { 128, 128, 128 }) };
            Assert.Equal(0, found.FindMatches(search, ref value));
            Assert.True(value >= 0.5);
        }

        // The server's plug-in host also takes the plug-ins built into its library: the index format plug-in is
        // initialized there, so a person's stored index bytes are read back as the index that wrote them.
        [Fact]
        public void ServerPluginHostTakesTheIndexFormatOfItsLibrary()
        {
            var host = PluginFactory.GetDeviceRegistry();

            Assert.Contains(host.Plugins, p => p is MacroscopIndex);
            var found = IndexSerializer.GetInstance().Deserialize(CrossCameraTrackingTests.Person(new double[] { 200, 30, 30 }, new double[] { 20, 30, 180 }).SerializeWithId());
            Assert.True(CrossCameraTrackingTests.IsRedTop(found));
        }
    }
}
