/*
 * Holds a shelf image and its zone polygon for display, raising change notifications through the
 * base view model helpers. SetShelfImage stores the image and rescales the polygon to its own
 * bounding box, so coordinates run from 0 to 1. It then builds a second point list that goes
 * around the unit square and then through the whole polygon.
 */
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using GUISDK.Helpers;

internal class ShelfImageWithBoundsViewModel : BaseViewModel
{
	public ShelfImageWithBoundsViewModel() {
		PolygonWithBoundingPoints = new PointCollection();
	}

	public BitmapSource ShelfImage {
		get {
			return
				NotifyPropertyGet(
					() => ShelfImage);
		}
		set => NotifyPropertySet(() => ShelfImage, value);
	}

	public PointCollection PolygonWithBoundingPoints {
		get {
			return
				NotifyPropertyGet(
					() => PolygonWithBoundingPoints);
		}
		set => NotifyPropertySet(() => PolygonWithBoundingPoints, value);
	}

	public PointCollection PolygonPoints {
		get { return NotifyPropertyGet(() => PolygonPoints); }
		set => NotifyPropertySet(() => PolygonPoints, value);
	}

	public void SetShelfImage(Point[] points, BitmapSource image){
		ShelfImage = image;
		UpdatePolygonPoints(points);
	}

	/// <summary>
	///   Обновляет точки полигона.
	/// </summary>
	/// <param name="points">Список точек для визуализации.</param>
	private void UpdatePolygonPoints(Point[] points) {
		// The previous collection is emptied before it is replaced, so any holder of it also sees
		// it empty.
		PolygonPoints?.Clear();
		var bounds = PolygonBoundsHelper.GetBoundingBox(points);
		var pointList = new PointCollection();
		foreach (var point in points) {
			// Example: points (2,3), (6,3), (6,7) have Left 2, Width 4, Top 3, Height 4, which
			// gives (0,0), (1,0), (1,1).
			var x = (point.X - bounds.Left) / bounds.Width;
			var y = (point.Y - bounds.Top) / bounds.Height;
			pointList.Add(new Point(x, y));
		}

		PolygonPoints = pointList;
		UpdatePolygonWithBounds();
	}

	/// <summary>
	///   Обновляет расширенный полигон для вывода на интерфейс.
	/// </summary>
	private void UpdatePolygonWithBounds() {
		PolygonWithBoundingPoints?.Clear();
		Point startPoint = default;
		var startIndex = 0;
		for (var i = 0; i < PolygonPoints.Count; i++) {
			var vertex = PolygonPoints[i];
			// Vertices below the top edge are skipped, and the first vertex within 1e-05 of Y = 0
			// sets the start; if none qualifies, the start stays index 0 at (0,0).
			if (vertex.Y > 1e-05) continue; startIndex = i;
			startPoint = vertex;
			break;
		}

		// The outline starts at the chosen vertex and visits corners (1,0), (1,1), (0,1), (0,0).
		// It then walks the polygon from startIndex to the end and wraps round to startIndex
		// again. For 3 vertices with startIndex 1, the list is start, four corners, P1, P2, P0,
		// P1.
		var sourcePoints =
			new PointCollection(
				new[] {
					startPoint,
					new Point(1.0, 0.0),
					new Point(1.0, 1.0),
					new Point(0.0, 1.0),
					new Point(0.0, 0.0)
				});
		for (var i = startIndex; i < PolygonPoints.Count; i++) {
			sourcePoints.Add(PolygonPoints[i]);
		}

		for (var j = 0; j <= startIndex; j++) {
			sourcePoints.Add(PolygonPoints[j]);
		}

		PolygonWithBoundingPoints = sourcePoints;
	}
}
