using System;
using System.Collections.Generic;
using Gardalor;
using Gardalor.Analysis;
using Gardalor.Analysis.ObjectIndexing;
using Xunit;

namespace Backend.Tests
{
    public class IndexerTests
    {
        // A person moving through a grey frame (a red top over blue trousers, 20 by 60 pixels), described as a person
        // with its cell split at the waist: the person indexer gives the object an index whose torso clusters are red
        // and whose leg clusters are blue, and the track keeps it.
        [Fact]
        public void HumanIndexerIndexesMovingPersonByPartColours()
        {
            const int width = 80, height = 80;
            var data = new byte[width * height * 3];
            var map = new short[height, width];
            var xs = new List<short>();
            var ys = new List<short>();
            for (int y = 0; y < height; y++)
                for (int x = 0; x < width; x++)
                {
                    int offset = (y * width + x) * 3;
                    bool person = x >= 20 && x < 40 && y >= 10 && y < 70;
                    bool top = y < 38;
                    data[offset] = (byte)(!person ? 128 : top ? 30 : 180);
                    data[offset + 1] = (byte)(!person ? 128 : 30);
                    data[offset + 2] = (byte)(!person ? 128 : top ? 200 : 20);
                    if (person)
                    {
                        map[y, x] = 1;
                        xs.Add((short)x);
                        ys.Add((short)y);
                    }
                }
            var motionObject = new MotionObject(xs.ToArray(), ys.ToArray(), width, height);
            var description = new HumanDescription(new GridCell(motionObject.Response, 0, 28), false, false, 1.0);
            motionObject.ObjectDescription = description;
            var motionMap = new MotionMap(map, new List<MotionObject> { motionObject }) { Source = MotionMapSource.HumanDetector };
            var image = new ImageData(width, height, data, DateTime.Now, 24, width * 3);

            new HumanIndexer().IndexMotionObject(0, motionMap, image, null);

            var index = (MacroscopIndex)description.GetIndex();
            Assert.True(index.IsPrimary);
            var parts = index.Pattern.Parts;
            Assert.Contains(parts, c => c.ClusterId == 2 && c.MeanRed > 150 && c.MeanBlue < 80);
            Assert.Contains(parts, c => c.ClusterId == 3 && c.MeanBlue > 150 && c.MeanRed < 80);
            Assert.DoesNotContain(parts, c => c.ClusterId == 2 && c.MeanBlue > 150);
        }

        // A frame whose rows end in padding (2 by 2 pixels, rows of 8 bytes) is repacked before indexing: its data
        // becomes the tight rows its new stride of 6 describes.
        [Fact]
        public void PaddedFrameIsRepackedIntoTightRows()
        {
            var data = new byte[] { 1, 2, 3, 4, 5, 6, 0, 0, 7, 8, 9, 10, 11, 12, 0, 0 };
            var image = new ImageData(2, 2, data, DateTime.UtcNow, 24, 8);

            ImageRepacker.PrepareFrame(image);

            Assert.Equal(6, image.Stride);
            Assert.Equal(new byte[] { 1, 2, 3, 4, 5, 6, 7, 8, 9, 10, 11, 12 }, image.Data);
        }
    }
}
