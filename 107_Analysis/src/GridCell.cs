/*
 * Pairs an ObjectTopology rectangle with a fixed row and column; Empty is one shared instance
 * built from Rect.Empty at row 0, column 0.
 */
using System.Windows;

public class GridCell : ObjectTopology
{
    private readonly int row;
    private readonly int column;

    public int Row { get { return row; } }

    public int Column { get { return column; } }

    public GridCell(Rect rect, int row, int column)
        : base(rect)
    {
        this.row = row;
        this.column = column;
    }

    public static readonly GridCell Empty = new GridCell(Rect.Empty, 0, 0);
}
