/*
 * Serializable wrapper around one readonly DateTime, stored as given without converting its Kind.
 */
using System;

namespace ConfigStorage.Common
{
   [Serializable]
   [GardalorSerializable]
   public class DateTimeLabel
   {
      public readonly DateTime DateTimeUtc;

      public DateTimeLabel(DateTime dateTimeUtc)
      {
         DateTimeUtc = dateTimeUtc;
      }
   }
}
