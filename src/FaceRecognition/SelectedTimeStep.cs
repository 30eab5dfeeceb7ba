/*
 * Time step choices from Hour to Month; the default value is Hour.
 */
namespace FaceRecognition
{
	public enum SelectedTimeStep
	{
        Hour,
        Day,
        Week,
        Month
	}
}
