/*
 * Writes all given items into one new zip at the target path with DotNetZip, using the fastest
 * compression, Zip64 only when sizes require it, and UTF-8 entry names.
 */
using System.Collections.Generic;
using System.Text;
using Ionic.Zip;
using Ionic.Zlib;

namespace LogPackUtil
{
    class ZippingService
    {
        public void Save(List<ZippingItem> archivedItems, string saveFullPath)
        {
            using (ZipFile zipFile = new ZipFile())
            {
                zipFile.CompressionLevel = CompressionLevel.BestSpeed;
                zipFile.UseZip64WhenSaving = Zip64Option.AsNecessary;
                zipFile.ProvisionalAlternateEncoding = Encoding.UTF8;
                
                foreach (var archivedItem in archivedItems)
                {
                    zipFile.AddItem(archivedItem.FileOrDirectoryPathOnDisk, archivedItem.FileOrDirectoryPathInArchive);
                    
                }
                zipFile.Save(saveFullPath);
            }
        }
    }
}
