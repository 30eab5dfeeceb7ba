/*
 * Opens a file as a box stream, defaulting to FileMode.Open, with the caller's access and sharing
 * limited to other readers.
 */
using System;
using System.IO;

public class ReadOnlyFileStream : BoxStream
{
   // Constructors
   public ReadOnlyFileStream(String path, FileAccess access) : this(path, FileMode.Open, access)
   {
      // Empty
   }
   public ReadOnlyFileStream(String path, FileMode mode, FileAccess access) : base(File.Open(path, mode, access, FileShare.Read) ) 
   {
      // Empty
   }
}
