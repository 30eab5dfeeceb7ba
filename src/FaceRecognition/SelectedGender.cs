/*
 * Gender filter choices; the default value is Both.
 */
namespace FaceRecognition
{
	public enum SelectedGender
	{
		Both,
		Female,
		Male
	}
}
