/*
 * A rectangle tagged with a column and a row index; Placeholder is an empty rectangle at column 0,
 * row 0.
 */
using System.Windows;

/// <summary>
/// Класс области обзорного представления.
/// </summary>
public class GridRegion : RectangleBase {
	public static readonly GridRegion Placeholder =
		new GridRegion(Rect.Empty, 0, 0);

	private readonly int column;

	private readonly int row;

	public int Column => column;

	public int Row => row;

	public GridRegion(Rect rect, int a, int b) : base(rect) {
		column = a;
		row = b;
	}
}
