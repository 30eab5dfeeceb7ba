using Gardalor.Analysis;
using Xunit;

namespace Backend.Tests
{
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
    }
}
