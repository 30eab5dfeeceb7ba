using System.Collections.Generic;
using System.Linq;
using Gardalor.Analysis;
using Gardalor.Archiving.InteractiveSearch;
using InteractiveSearch.Common;
using InteractiveSearch.Common.Indexes;
using Xunit;

namespace Backend.Tests
{
    public class InteractiveSearchIndexTests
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

        private static IndexatorSearchParams Example(float[] embedding, List<ObjectColor> clothes, bool drawn)
        {
            return new IndexatorSearchParams(new McIndex(new PersonIndex(embedding, clothes, drawn)), 0);
        }
    }
}
