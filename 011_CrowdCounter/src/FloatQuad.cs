/// <summary>
/// Holds an axis-aligned box as float minimum and maximum corners.
/// </summary>
public class FloatQuad
{
    public float MinX;


    public float MinY;


    public float MaxX;


    public float MaxY;
}
