using Xunit;

namespace Backend.Tests
{
    // A decoding subscriber's options (DecodingSubscriberOptions): cloning and copying.
    public class DecodingOptionsTests
    {
        // A clone owns its own parameters; CopyFrom fills the parameters object already held, so its holders see the
        // new values.
        [Fact]
        public void CloneIsDeepAndCopyFromKeepsTheParametersObject()
        {
            var source = new DecodingSubscriberOptions { IsEnabled = true };
            source.SubscriberParams.DecodingFps = 5;
            source.SubscriberParams.VideoRequiredFramesSkippingMode = VideoRequiredFramesSkippingModes.KeyFramesOnly;

            var clone = (DecodingSubscriberOptions)source.Clone();
            clone.SubscriberParams.DecodingFps = 25;
            Assert.Equal(5, source.SubscriberParams.DecodingFps);

            var target = new DecodingSubscriberOptions();
            var held = target.SubscriberParams;
            target.CopyFrom(source);
            Assert.True(target.IsEnabled);
            Assert.Same(held, target.SubscriberParams);
            Assert.Equal(5, held.DecodingFps);
            Assert.Equal(VideoRequiredFramesSkippingModes.KeyFramesOnly, held.VideoRequiredFramesSkippingMode);
        }
    }
}
