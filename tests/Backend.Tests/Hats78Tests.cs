using System;
using System.Collections.Generic;
using System.Linq;
using Gardalor;
using ShelfFullness.Common;
using Xunit;
using Point = System.Windows.Point;

namespace Backend.Tests
{
    // Issue 41, part hats7: the shelf editor's check of its zones before they are saved (028's ShelfImageValidator over
    // ShelfZone and ZoneGeometryChecker): one message a failed check, naming its zones; a zone failing one check is not
    // tried by the later ones.
    public class Hats78Tests
    {
        private static ShelfZone Zone(string name, bool withPicture, params Point[] points)
        {
            var polygon = new GUISDK.ZonePolygon(name) { Points = points.ToList() };
            var picture = withPicture ? new ImageData(4, 4, new byte[48], DateTime.MinValue, 24, 12) : null;
            return new ShelfZone(polygon, default(Threshold), CheckInterval.CheckInterval5Sec, picture,
                new System.Drawing.Size(1000, 1000));
        }

        private static Point[] Square(double from, double to) =>
            new[] { new Point(from, from), new Point(to, from), new Point(to, to), new Point(from, to) };

        [Fact]
        public void ShelfValidatorNamesEachZoneUnderItsFirstFailedCheck()
        {
            var noPicture = Zone("Zone1", false, Square(0.1, 0.5));
            var tooSmall = Zone("Zone2", true, Square(0.1, 0.15));
            var moved = Zone("Zone3", true, Square(0.1, 0.5));
            var good = Zone("Zone4", true, Square(0.2, 0.6));
            var shelves = new List<ShelfZone> { noPicture, tooSmall, moved, good };
            var scaled = new List<Point[]> { Square(0.1, 0.5), Square(0.1, 0.15), Square(0.1, 0.52), Square(0.2, 0.6) };

            Assert.False(new ShelfImageValidator(shelves, scaled).TryValidate(out var message));
            // Each failed zone named once, under the checks in their order: picture missing, too small, moved.
            foreach (var name in new[] { "Zone1", "Zone2", "Zone3" })
                Assert.Single(message.Split(' ', ',', '\n', '\r').Where(word => word == name));
            Assert.True(message.IndexOf("Zone1") < message.IndexOf("Zone2") && message.IndexOf("Zone2") < message.IndexOf("Zone3"));
            Assert.DoesNotContain("Zone4", message);

            Assert.True(new ShelfImageValidator(new List<ShelfZone> { good }, new List<Point[]> { Square(0.2, 0.6) })
                .TryValidate(out message));
            Assert.Equal(string.Empty, message);
        }
    }
}
