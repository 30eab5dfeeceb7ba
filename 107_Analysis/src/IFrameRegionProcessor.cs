/*
 * Contract for initializing, scoring, validating and processing image regions against a
 * ClassifierCascade, using raw pixel bytes, image dimensions, stride and a rectangle.
 */
using System.Drawing;

public interface IFrameRegionProcessor
{
  double CalculateRegionScore( int startX, int startY, ClassifierCascade model );
  void ProcessRegion( byte[] bytes, int widthImg, int heightImg, int stride, IRegionCollection filterType, Rectangle rect );
  bool TryValidateRegion( byte[] bytes, ClassifierCascade model );
  void InitializeRegion( ClassifierCascade model );
}
