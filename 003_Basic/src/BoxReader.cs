/*
 * Splits a box stream into an ordered list of top-level boxes, remembering the movie box (wrapped
 * as an Mp4Movie over the same stream), the file-type box, and whether media data came before the
 * movie. The constructor that takes a movie skips parsing and gives an empty box list marked
 * complete.
 */
using System;
using System.Collections.Generic;

public class BoxReader
{
   List<Mp4Box> boxes;
   BundleBox mediaHeader;
   Boolean isComplete;
   Mp4Movie fileHeader;
   public BoxReader(Mp4Movie movie)
   {
      FileHeader = movie;
      IsComplete = true;
      Boxes = new List<Mp4Box>();
   }
   public BoxReader(BoxStream stream) : this(stream, new BoxParser(), false)
   {
      // Empty
   }
   public BoxReader(BoxStream stream, BoxParser parser) : this(stream, parser, false)
   {
      // Empty
   }
   /// <summary>
   /// Loops until the parser returns null, keeping every parsed box in order; with stopAfterMovie
   /// set, reading ends right after the movie box and later boxes stay unread in the stream.
   /// </summary>
   public BoxReader(BoxStream stream, BoxParser parser, Boolean stopAfterMovie)
   {
      Boxes = new List<Mp4Box>();
      IsComplete = true;
      Boolean reading = true;
      while(reading)
      {
         Mp4Box box = parser.ParseBox(stream);
         if(box != null)
         {
            Boxes.Add(box);
            if(box.Type == Mp4BoxTypes.MovieType)
            {
               FileHeader = new Mp4Movie((ContainerBox)box, stream);
               if(stopAfterMovie)
               {
                  reading = false;
               }
            }
            else if(box.Type == Mp4BoxTypes.FileTypeType)
            {
               MediaHeader = (BundleBox)box;
            }
            else if(box.Type == Mp4BoxTypes.MediaDataType && FileHeader == null)
            {
               IsComplete = false;
            }
         }
         else
         {
            reading = false;
         }
      }
   }
   public List<Mp4Box> Boxes
   {
      get
      {
         return boxes;
      }
      private set
      {
         boxes = value;
      }
   }
   public BundleBox MediaHeader
   {
      get
      {
         return mediaHeader;
      }
      private set
      {
         mediaHeader = value;
      }
   }
   public Boolean IsComplete
   {
      get
      {
         return isComplete;
      }
      private set
      {
         isComplete = value;
      }
   }
   public Mp4Movie FileHeader
   {
      get
      {
         return fileHeader;
      }
      private set
      {
         fileHeader = value;
      }
   }
}
