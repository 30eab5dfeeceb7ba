using System.Windows;
using Xunit;

namespace Backend.Tests
{
    // The auto zoom (114): the visualizer's transformer zooms the viewer's frames into the rectangle of the analyst's
    // last zoom event, a tenth of the way a frame. (Under Mono the plug-in's analyst, holding a WPF window, does not
    // load, and its visualizer draws with WPF.)
    public class AutoZoomTests
    {
        [Fact]
        public void TransformerZoomsIntoTheAnalystsRect()
        {
            var source = new FishEyeTests.Frame(200, 200);
            for (var y = 100; y < 200; y++)
                for (var x = 100; x < 200; x++)
                    source.Bytes[(y * 200 + x) * 4] = 255; // the bottom right quarter is blue
            var transformer = new AutoZoomTransformer { TargetRect = new Rect(0.5, 0.5, 0.5, 0.5) };

            // A view nearly as large as the picture is not zoomed.
            Assert.False(transformer.TransformFrame(source, new FishEyeTests.Frame(190, 190)).IsTransformed);

            var view = new FishEyeTests.Frame(100, 100);
            Assert.True(transformer.TransformFrame(source, view).IsTransformed);
            Assert.Equal(0, view.Blue(0.1, 0.1)); // one step of ten towards the rect: still the picture's top left
            for (var i = 0; i < 100; i++)
                transformer.TransformFrame(source, view);
            Assert.Equal(255, view.Blue(0.02, 0.02));
            Assert.Equal(255, view.Blue(0.98, 0.98));
        }

        // A small rect of a picture wider than the view grows to the larger of the view's two ratios to the picture
        // (here a half), so no side of the picture is enlarged: the view's top shows the picture's rows from 0.3 on.
        [Fact]
        public void SmallRectOfAWidePictureIsEnlargedOnNeitherSide()
        {
            var source = new FishEyeTests.Frame(400, 200);
            for (var y = 60; y < 80; y++)
                for (var x = 0; x < 400; x++)
                    source.Bytes[(y * 400 + x) * 4] = 255; // rows 0.3 to 0.4 are blue
            var transformer = new AutoZoomTransformer { TargetRect = new Rect(0.5, 0.5, 0.1, 0.1) };

            var view = new FishEyeTests.Frame(100, 100);
            for (var i = 0; i < 200; i++)
                transformer.TransformFrame(source, view);
            Assert.Equal(255, view.Blue(0.5, 0.1));
            Assert.Equal(0, view.Blue(0.5, 0.5));
        }
    }
}
