/*
 * Holds one image sample with its encoded or packed pixel data, its class label, and the train and
 * test flags from which the predicates derive its role.
 */
using System.Drawing;
public class TrainImage {
	public Bitmap Image;
	public byte[] EncodedBytes;
	public byte[] PackedBytes;
	public int Label; // Номер класса
	public bool IsTrain;
	public bool IsTest;
	public double ScoreLow;
	public double ScoreHigh;
	public int ImageSize;
	public IFrameProcessor TrainingFeature;
	/// <summary>
	/// Any label that is not negative, including 0, counts as positive.
	/// </summary>
	public bool IsTrainingPositive { get { return IsTrain && !( Label < 0 ); } }
	public bool IsTrainingNegative { get { return IsTrain && Label < 0; } }
	public bool IsTestPositive { get { return IsTest && !( Label < 0 ); } }
	public bool IsTestNegative { get { return IsTest && Label < 0; } }
	/// <summary>
	/// Outside the train and test sets, label 0 marks an image as unlabeled and any other label
	/// marks it as having another label.
	/// </summary>
	public bool HasOtherLabel { get { return !IsTrain && !IsTest && Label != 0; } }
	public bool IsUnlabeled { get { return !IsTrain && !IsTest && Label == 0; } }
	public void LoadFromFile( string path ) {
		Image = new Bitmap( path );
		bool convert = true;
		// Encode fills ImageSize through the ref argument. The bitmap stays in Image, unlike in
		// LoadPackedFromFile, which disposes its bitmap after packing.
		EncodedBytes = BitmapFactory.Encode( Image, ref ImageSize, convert );
	}
	public void LoadFromBitmap( Bitmap bitmap ) {
		Image = bitmap;
		bool convert = true;
		EncodedBytes = BitmapFactory.Encode( bitmap, ref ImageSize, convert );
	}
	public void LoadPackedFromFile( string path ) {
		using ( var bitmap = new Bitmap( path ) ) {
			PackedBytes = BitmapFactory.Pack( bitmap );
		}
	}
}
