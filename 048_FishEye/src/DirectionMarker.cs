/*
 * Draws a direction marker on a WPF canvas: a small disc at the head point that turns yellow under
 * the mouse, over a nearly invisible backdrop the size of the canvas. Each DrawSpokes call clears
 * the canvas and draws a head-to-footer line, two side lines and a half-opaque circle around the
 * head. It then calls Update, which puts the backdrop and disc back on top.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;
using System.Windows.Input;

class DirectionMarker
{
	static readonly Brush InitialColor = Brushes.Crimson;
	static readonly Brush HoverColor = Brushes.Yellow;

	readonly Canvas mMainCanvas;

	const double CircleRadius = 16.0;
	const double HeadRadius = 6.0;
	const double FooterRadius = 8.0;

	public Ellipse Marker;
	public UIElement Backdrop;

	public DirectionMarker(Canvas canvas, Point head)
	{
		mMainCanvas = canvas;
		// An alpha of 1 keeps the backdrop almost invisible, while its non-null fill still lets it
		// receive mouse hits over the whole canvas.
		Backdrop = new Ellipse
		{
			Width = canvas.Width,
			Height = canvas.Height,
			Fill = new SolidColorBrush(Color.FromArgb(1, 1, 1, 1))
		};

		Marker = new Ellipse
		{
			Stroke = InitialColor,
			Width = 2 * HeadRadius,
			Height = 2 * HeadRadius,
			Fill = InitialColor
		};

		Marker.MouseEnter += (object s, MouseEventArgs e) =>
		{
			Marker.Fill = HoverColor;
		};
		Marker.MouseLeave += (object s, MouseEventArgs e) =>
		{
			Marker.Fill = InitialColor;
		};

		Update(head);
	}

	/// <summary>
	/// The backdrop and disc are added after positioning, so they sit above whatever was added
	/// before the call.
	/// </summary>
	void Update(Point head)
	{
		Canvas.SetLeft(Marker, head.X - HeadRadius);
		Canvas.SetTop(Marker, head.Y - HeadRadius);

		mMainCanvas.Children.Add(Backdrop);
		mMainCanvas.Children.Add(Marker);
	}

	public void DrawSpokes(Point head, Point footer, double phi, double theta)
	{
		var h = GetEndHeadAndFooter(head, phi, theta);

		var mainLine = new Line
		{
			Stroke = InitialColor,
			X1 = head.X,
			X2 = footer.X,
			Y1 = head.Y,
			Y2 = footer.Y,
			StrokeThickness = 3.0
		};

		var footerLine1 = new Line
		{
			Stroke = InitialColor,
			X1 = h[0].X,
			X2 = footer.X,
			Y1 = h[0].Y,
			Y2 = footer.Y,
			StrokeThickness = 3.0
		};

		var footerLine2 = new Line
		{
			Stroke = InitialColor,
			X1 = h[1].X,
			X2 = footer.X,
			Y1 = h[1].Y,
			Y2 = footer.Y,
			StrokeThickness = 3.0
		};

		var footerCircle = new Ellipse
		{
			Stroke = InitialColor,
			Opacity = 0.5,
			Width = 2.0 * phi,
			Height = 2.0 * phi,
			StrokeThickness = 3.0
		};

		// Offsetting by phi on both axes centres this circle of radius phi on the head.
		Canvas.SetLeft(footerCircle, head.X - phi);
		Canvas.SetTop(footerCircle, head.Y - phi);

		mMainCanvas.Children.Clear();
		mMainCanvas.Children.Add(mainLine);
		mMainCanvas.Children.Add(footerLine1);
		mMainCanvas.Children.Add(footerLine2);
		mMainCanvas.Children.Add(footerCircle);

		Update(head);
	}

	/// <summary>
	/// Finds a base point at distance minus CircleRadius from head, at angle in degrees, then two
	/// points FooterRadius away on either side, perpendicular to that direction. For example, head
	/// (0,0), distance 26 and angle 0 give the base (10,0) and the points (10,-8) and (10,8).
	/// </summary>
	List<Point> GetEndHeadAndFooter(Point head, double distance, double angle)
	{
		var x = head.X + (distance - CircleRadius) * Math.Cos(angle * Math.PI / 180);
		var y = head.Y + (distance - CircleRadius) * Math.Sin(angle * Math.PI / 180);
		var dy = FooterRadius * Math.Sin(angle * Math.PI / 180);
		var dx = FooterRadius * Math.Cos(angle * Math.PI / 180);

		return new List<Point>
		{
			new Point(x + dy, y - dx),
			new Point(x - dy, y + dx)
		};
	}
}
