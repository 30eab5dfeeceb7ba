using System.Linq;
using Gardalor.Analysis;
using Gardalor.Analysis.ObjectIndexing;
using Xunit;

namespace Backend.Tests
{
    // The descriptor a client gets of a found object (ObjectIndexConverter.CreateDescriptor): its class, its parts' names
    // and colours, its dominant colour and the search's certainty.
    public class AnalysisDescriptorTests
    {
        // What a client is told of a found person: its class, its parts' names and colours (the red top as the torso,
        // the blue trousers as the legs), the whole object's dominant colour and the search's certainty.
        [Fact]
        public void FoundPersonIsDescribedByItsPartColours()
        {
            var person = new HumanIndex();
            person.Parts.Add(new ClusterStatistics(0.5, 0.3, 200, 30, 30, 0.6, (int)HumanIndex.HumanParts.Torso));
            person.Parts.Add(new ClusterStatistics(0.5, 0.8, 20, 30, 180, 0.4, (int)HumanIndex.HumanParts.Legs));
            var found = new MacroscopIndex(true) { Pattern = person };
            found.Clusters.Add(new ColorCluster { sr = 200, sg = 30, sb = 30, sn = 0.6, sx = 0.5, sy = 0.3, active = true });

            IObjectIndexFactory factory = new ObjectIndexConverter();
            IndexDescriptor description = factory.CreateDescriptor(found, 0.8);

            Assert.Equal(PossibleClasses.Person, description.ClassKind);
            Assert.Equal(0.8, description.Validity);
            Assert.Equal("TorsoCluster", description.ClusterNames[2]);
            Assert.Equal("LegsCluster", description.ClusterNames[3]);
            var torso = description.PartColors.Single(c => c.ClusterIndex == 2);
            Assert.Equal(new byte[] { 200, 30, 30 }, new[] { torso.R, torso.G, torso.B });
            var legs = description.PartColors.Single(c => c.ClusterIndex == 3);
            Assert.Equal(180, legs.B);
            Assert.Equal(200, description.DominantColors.Single().R);
        }

        // A car's parts are numbered after the person's (its body is 11, not 1), so the two never share a name; a
        // cluster of no known part belongs to no name.
        [Fact]
        public void CarPartsAreNumberedApartFromPersonParts()
        {
            var car = new CarIndex();
            car.Parts.Add(new ClusterStatistics(0.5, 0.5, 90, 90, 90, 0.7, (int)CarIndex.CarParts.Body));
            car.Parts.Add(new ClusterStatistics(0.5, 0.9, 10, 10, 10, 0.1, (int)CarIndex.CarParts.Unknown));
            var found = new MacroscopIndex(true) { Pattern = car };

            IndexDescriptor description = new ObjectIndexConverter().CreateDescriptor(found, 0.5);

            Assert.Equal(PossibleClasses.Vehicle, description.ClassKind);
            Assert.Equal("CarBodyCluster", description.ClusterNames[11]);
            Assert.False(description.ClusterNames.ContainsKey(1));
            Assert.Equal(new[] { 11, -1 }, description.PartColors.Select(c => c.ClusterIndex).ToArray());
        }
    }
}
