using System;
using System.Linq;
using Gardalor.NewArchive;
using Xunit;

namespace Backend.Tests
{
    // Issue 25 (part arch25c): the storage layer's file record is ArchiveStreamKey (the layer's ArchiveFile and StreamKey);
    // FileInitializerDictionary keeps a value per file by the file's description, folder and id, as the index
    // holder keeps each file's indexes.
    public class Arch25cTests
    {
        [Fact]
        public void FilesAreKeptByFolderAndIdAndAFolderGoesWithItsLastFile()
        {
            var channel = Guid.NewGuid();
            var description = new ArchiveMediaDescriptionKey(ArchiveTypes.MainArchive, Gardalor.NewArchive.MediaTypes.Video, channel);
            var drive = Guid.NewGuid();
            var folder = Guid.NewGuid();
            var otherFolder = Guid.NewGuid();
            var first = new ArchiveStreamKey(description, drive, folder, Guid.NewGuid());
            var second = new ArchiveStreamKey(description, drive, folder, Guid.NewGuid());
            var elsewhere = new ArchiveStreamKey(description, drive, otherFolder, Guid.NewGuid());

            var files = new FileInitializerDictionary<int>();
            files.SetValue(first, 1);
            files.SetValue(second, 2);
            files.SetValue(elsewhere, 3);
            files.SetValue(second, 22);

            Assert.Equal(2, files.FilesCount(description, folder));
            Assert.Equal(1, files.FilesCount(description, otherFolder));
            Assert.True(files.TryGetValue(first, out var value));
            Assert.Equal(1, value);
            Assert.True(files.TryGetValue(second, out value));
            Assert.Equal(22, value);

            Assert.True(files.TryDeleteValue(first));
            Assert.False(files.TryGetValue(first, out _));
            Assert.Equal(1, files.FilesCount(description, folder));
            Assert.True(files.TryDeleteValue(second));
            Assert.False(files.TryDeleteValue(second));
            Assert.Equal(0, files.FilesCount(description, folder));

            var left = files.GetEnumerator().ToList();
            Assert.Single(left);
            Assert.Equal(elsewhere.FileId, left[0].Key.FileId);
            Assert.Equal(otherFolder, left[0].Key.FolderId);
            Assert.Equal(3, left[0].Value);
        }
    }
}
