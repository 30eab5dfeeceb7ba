/// <summary>
/// Computes a 32-bit FNV-1a style hash over the text's UTF-16 chars, one char per step. Null yields
/// 0.
/// </summary>
internal sealed class FnvHashing
{
   internal static uint ComputeFnvHash(string text)
   {
      uint hash = 0;
      if (text != null)
      {
         hash = 2166136261u;
         for (var i = 0; i < text.Length; i++)
         {
            hash = (text[i] ^ hash) * 16777619u;
         }
      }

      return hash;
   }
}
