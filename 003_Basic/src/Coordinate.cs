/*
 * Holds a pair of integer X and Y values set together by the constructor.
 */
using System;

[Obsolete("Устарело от 30.09.2014. Следует использовать DigitalPort из сборки MacroscopSDK")]
public class Coordinate
{
	public int Y;

	public int X;

	public Coordinate(int x, int y)
	{
		Y = y;
		X = x;
	}
}
