using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using Gardalor;
using Gardalor.Analysis;
using Xunit;

namespace Backend.Tests
{
    // The object index's checks and files: the detectors' perspective height check (GeometryChecks) and an index file read
    // back by IndexFileLoader into its person descriptor.
    public class AnalysisIndexTests
    {
        // The detectors' height check: a person box passes only when its height is what the camera's perspective
        // expects at its foot row (person 1.8 of ClassTable's scales). Here a person is 10% of a 240-row frame at
        // relative height 0.2 and 40% at 0.9; without a perspective every box passes.
        [Fact]
        public void PersonBoxMustFitThePerspectiveAtItsFoot()
        {
            var perspective = new PerspectiveModel(new PerspectiveSettings { H1 = 0.1, Y1 = 0.2, H2 = 0.4, Y2 = 0.9 });

            Assert.True(GeometryChecks.IsHeightConsistent(168, 24, 1, 240, perspective, 1.8));
            Assert.False(GeometryChecks.IsHeightConsistent(152, 40, 1, 240, perspective, 1.8));
            Assert.False(GeometryChecks.IsHeightConsistent(0, 24, 1, 240, perspective, 1.8));
            Assert.True(GeometryChecks.IsHeightConsistent(0, 24, 1, 240, null, 1.8));
        }

        // An index file (its length, then the index's bytes with their format id) is read back into the colour
        // index it holds, and its person descriptor keeps the parts' colours.
        [Fact]
        public void IndexFileIsReadBackIntoItsPersonDescriptor()
        {
            new MacroscopIndex().Initialize(new ServerPluginHost(null));
            var person = new Gardalor.Analysis.ObjectIndexing.HumanIndex();
            person.Parts.Add(new ClusterStatistics(0.5, 0.3, 200, 30, 30, 0.6, 2));
            person.Parts.Add(new ClusterStatistics(0.5, 0.8, 20, 30, 180, 0.4, 3));
            byte[] bytes = new MacroscopIndex { Pattern = person }.SerializeWithId();
            string path = Path.GetTempFileName();
            try
            {
                using (var writer = new BinaryWriter(File.Create(path)))
                {
                    writer.Write(bytes.Length);
                    writer.Write(bytes);
                }

                ObjectIndex read = IndexFileLoader.TryLoadIndexData(path);

                Assert.IsType<Gardalor.Analysis.ObjectIndexing.HumanIndex>(read);
                Assert.Equal(new[] { 200.0, 180.0 }, new[] { read.Parts[0].MeanRed, read.Parts[1].MeanBlue });
            }
            finally
            {
                File.Delete(path);
            }
        }
    }
}
