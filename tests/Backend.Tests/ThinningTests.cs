using System.Linq;
using Gardalor.Config;
using Xunit;

namespace Backend.Tests
{
    public class ThinningTests
    {
        private static SecChannel Channel()
        {
            return new SecChannel
            {
                Name = "Gate",
                ArchiveMinDeepnessInDays = 7,
                ArchiveMaxDeepnessInDays = 30,
                ArchiveThinningSettings = new ArchiveThinningSettings
                {
                    Layer1 = new ArchiveThinningLayerSettings { LayerEnabled = true, MinDeepnessInDays = 7, MaxDeepnessInDays = 14, RequiredFps = 2 },
                    Layer2 = new ArchiveThinningLayerSettings { LayerEnabled = true, MinDeepnessInDays = 14, MaxDeepnessInDays = 30, RequiredFps = 0.5 },
                },
            };
        }

        // The server builds each channel's plan from its settings against its ArchiveQueue (ServerHost.CreateThinningPlan).
        [Fact]
        public void ChannelPlanThinsOlderVideoLayerByLayerFromItsConfiguredDepth()
        {
            var rules = ThinningPlan.GetThinningsPlanForChannel(Channel(), new ArchiveQueue(false)).Rules.ToList();

            Assert.Equal(3, rules.Count);
            Assert.False(rules[0].Layer.IsEnabled);
            Assert.Equal(7, rules[0].Deepness.X);
            Assert.Equal(new[] { 1, 2 }, rules.Skip(1).Select(r => r.Layer.Layer));
            Assert.Equal(new[] { 2, 0.5 }, rules.Skip(1).Select(r => r.Layer.RequiredFps));
            Assert.Equal(new[] { 7.0, 14 }, rules.Skip(1).Select(r => r.Deepness.X));
            Assert.Equal(new[] { 14.0, 30 }, rules.Skip(1).Select(r => r.Deepness.Y));
        }

        [Fact]
        public void WithThinningLeftOutByTheLicenceTheWholeDepthKeepsFullRate()
        {
            var rule = Assert.Single(ThinningPlan.GetThinningsPlanForChannel(Channel(), new ArchiveQueue(true)).Rules);

            Assert.False(rule.Layer.IsEnabled);
            Assert.Equal(7, rule.Deepness.X);
            Assert.Equal(30, rule.Deepness.Y);
        }
    }
}
