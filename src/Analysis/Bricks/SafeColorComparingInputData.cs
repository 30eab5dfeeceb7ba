/*
 * Wraps two images and a MotionVector in a TrackingState. The getters build new SafeImage wrappers
 * from the stored values on every read.
 */
namespace Analysis.Bricks
{
	public class SafeColorComparingInputData:SafeData<TrackingState>
	{
		public SafeImage FirstImage
		{
			get
			{
				return new SafeImage( Target.Previous);
			}
		}
		public SafeImage SecondImage
		{
			get
			{
				return new SafeImage( Target.Next);
			}
		}
		public MotionVector ObjectRect
		{
			get
			{
				return Target.Meta;
			}
		}
		public SafeColorComparingInputData( SafeImage firstImage, SafeImage secondImage, MotionVector objectRect )
		{
			Target = new TrackingState 
						{ 
							Previous = firstImage.Target, 
							Next = secondImage.Target, 
							Meta = objectRect
						};
		}
	}
}
