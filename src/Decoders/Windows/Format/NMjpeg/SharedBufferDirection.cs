namespace Decoders.Windows.Format.NMjpeg
{
   /// <summary>
   /// Вид владения буфером
   /// </summary>
   public enum SharedBufferDirection
   {
      /// <summary>
      /// Чтение
      /// </summary>
      Reading,
      /// <summary>
      /// Запись
      /// </summary>
      Writing
   } // enum SharedBufferDirection
}
