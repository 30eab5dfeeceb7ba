/*
 * Wraps one image's Target as the Frame of a NativeOptionsArgs.
 */
namespace Analysis.Bricks
{
	public class SafeFireInputData:SafeData<NativeOptionsArgs>
	{
		public SafeFireInputData( SafeImage image )
		{
			Target = new NativeOptionsArgs()
			{
				Frame = image.Target
			};
		}
	}
}
