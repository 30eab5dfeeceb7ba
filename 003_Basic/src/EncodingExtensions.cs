using System.Text;
 
/// <summary>
/// Extensions для создания референсного массива из типа System.Text.Encoding
/// </summary>
public static class EncodingExtensions
{
	/// <summary>
	/// Получение референсного массива по строке 
	/// </summary>
	/// <param name="encoding">Кодировка System.Text.Encoding</param>
	/// <param name="text">Исходная строка</param>
	/// <param name="memoryManager">Экземпляр провайдера памяти</param>
	/// <returns>Экземпляр референсного массива</returns>
	public static Gardalor.IReferencedBytes EncodeToReferencedBytes(this Encoding encoding, string text, Gardalor.IBytesMemoryManager memoryManager)
	{

		// The buffer is sized for the worst case; only the bytes actually written are exposed in
		// the result.
		int maxByteCount = encoding.GetMaxByteCount(text.Length);

		// The full buffer reference is released on exit; the returned sub-reference is what keeps
		// the data for the caller.
		using (Gardalor.IReferencedBytes bytes = memoryManager.CreateReferencedBytes(maxByteCount))
		{
			int byteCount = encoding.GetBytes(text, 0, text.Length, bytes.Buffer, bytes.Offset);
			return bytes.CreateSubReferencedBytes(0, byteCount);
		}


	}
}
