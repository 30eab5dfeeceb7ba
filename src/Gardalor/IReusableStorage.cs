/*
 * Contract for handing out a T array by requested size and taking arrays back through ReleaseData.
 */
namespace Gardalor
{
	public interface IReusableStorage<T>
	{
		T[] AcquireData(int size);

		void ReleaseData(T[] array);
	}
}
