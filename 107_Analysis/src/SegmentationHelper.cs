/*
 * Merges overlapping object detections and grows seeded regions in an image. MergeDetections
 * passes final detections through unchanged and unpacks the rest into parallel lists.
 * SuppressOverlaps rescores and prunes those lists by mutual overlap, and MergeDetections rebuilds
 * detections from the survivors. GroupRectangles is a separate pass that clusters rectangles and
 * keeps the best of each cluster. Watershed labels pixels of a sub-rectangle of a 3-byte-per-pixel
 * buffer by flooding from foreground and background seeds through a priority queue, with
 * BuildNeighbourOffsets and EnqueueNeighbour supplying the eight neighbour steps and their
 * colour-difference priorities.
 */
using System;
using System.Collections.Generic;
using System.Drawing;

public static class SegmentationHelper
{
	/// <summary>
	/// Per-pixel Watershed states: 0 unvisited, -1 boundary where two regions meet, -2 waiting in
	/// the queue, 1 foreground, 2 background; BuildNeighbourOffsets also uses 1, 0 and -1 as plain
	/// column steps.
	/// </summary>
	private const short LabelNone = 0 ;
	private const short LabelConflict = -1 ;
	private const short LabelQueued = -2 ;
	private const short LabelForeground = 1 ;
	private const short LabelBackground = 2 ;

	/// <summary>
	/// Square root of two, applied to colour differences across diagonal steps so they cost more
	/// than straight steps.
	/// </summary>
	private const float DiagonalFactor = 1.4142135f ;
	/// <summary>
	/// Channel weights for the colour difference; the three sum to 1.
	/// </summary>
	private const float RedWeight = 0.3f ;
	private const float GreenWeight = 0.59f ;
	private const float BlueWeight = 0.11f ;
	/// <summary>
	/// Share of the smaller rectangle's area that an intersection must reach for SuppressOverlaps
	/// to drop the lower-scoring rectangle.
	/// </summary>
	private const double OverlapThreshold = 0.4f ;

	/// <summary>
	/// The result holds the final detections in input order, followed by the surviving non-final
	/// detections in descending score.
	/// </summary>
	public static List< Detection > MergeDetections ( List< Detection > detections )
	{
		List< Detection > result = new List< Detection > () ;

		List< Rectangle > rects = new List< Rectangle > ( detections.Count ) ;
		List< int > classes = new List< int > ( detections.Count ) ;
		List< double > confidences = new List< double > ( detections.Count ) ;
		List< List< ClassifierCascade > > cascades = new List< List< ClassifierCascade > > ( detections.Count ) ;
		List< double > weights = new List< double > ( detections.Count ) ;

		// Index i means the same detection in all five lists, and SuppressOverlaps reorders all
		// five together.
		foreach ( Detection detection in detections )
		{
			if ( detection.IsFinal )
			{
				result.Add ( detection ) ;
			}
			else
			{
				rects.Add ( detection.Bounds ) ;
				classes.Add ( detection.ClassId ) ;
				confidences.Add ( detection.Confidence ) ;
				cascades.Add ( detection.Cascades ) ;
				weights.Add ( detection.Weight ) ;
			}
		}

		SuppressOverlaps ( rects, classes, confidences, OverlapThreshold, cascades, weights ) ;

		for ( int index = 0 ; index < rects.Count ; index++ )
		{
			Rectangle rect = rects[ index ] ;
			Detection merged = ClassificationTables.CreateDetection (
				 rect.X, rect.Y, rect.Width, rect.Height, weights[ index ], classes[ index ], confidences[ index ] ) ;
			// Cascades are reattached after CreateDetection, whose parameters do not include them.
			merged.Cascades = cascades[ index ] ;
			result.Add ( merged ) ;
		}

		return result ;
	}

	/// <summary>
	/// Rewrites rects and labels to hold one rectangle per cluster, the most confident member, and
	/// only when that confidence exceeds 0.5; confidences is not cleared and stays indexed by the
	/// original positions.
	/// </summary>
	public static void GroupRectangles ( List< Rectangle > rects, List< int > labels, List< double > confidences, double eps )
	{
		int count = rects.Count ;
		if ( count == 0 )
		{
			return ;
		}

		// clusterIds[i] is the cluster slot of rectangle i and indexes the per-cluster arrays
		// below, which are sized for the worst case of one cluster per rectangle.
		List< int > clusterIds = RectangleClustering.ClusterIndices < Rectangle > ( rects, RectangleClustering.RectanglesOverlap , eps ) ;
		Rectangle[] bestRects = new Rectangle[ count ] ;
		int[] bestLabels = new int[ count ] ;
		int[] bestIndices = new int[ count ] ;
		int clusterCount ;

		for ( int index = 0 ; index < count ; index++ )
		{
			// -1 marks a slot that has no member yet.
			bestLabels[ index ] = -1 ;
		}

		clusterCount = 0 ;
		for ( int index = 0 ; index < count ; index++ )
		{
			// The first member fills a slot; a later one replaces it only if strictly more
			// confident, so ties keep the earlier rectangle.
			if ( ( bestLabels[ clusterIds[ index ] ] == -1 ) || ( confidences[ index ] > confidences[ bestIndices[ clusterIds[ index ] ] ] ) )
			{
				bestLabels[ clusterIds[ index ] ] = labels[ index ] ;
				bestIndices[ clusterIds[ index ] ] = index ;
				bestRects[ clusterIds[ index ] ] = rects[ index ] ;
				clusterCount++ ;
			}
		}

		rects.Clear () ;
		labels.Clear () ;

		for ( int cluster = 0 ; cluster < clusterCount ; cluster++ )
		{
			// The scan stops at the first slot that received no member.
			if ( bestLabels[ cluster ] == -1 )
			{
				break ;
			}

			if ( confidences[ bestIndices[ cluster ] ] > 0.5 )
			{
				rects.Add ( bestRects[ cluster ] ) ;
				labels.Add ( bestLabels[ cluster ] ) ;
			}
		}
	}

	/// <summary>
	/// Scores each rectangle by its confidence plus its same-label overlaps, then keeps rectangles
	/// greedily from the highest score down, dropping lower ones that overlap too much. Example:
	/// two same-label 100-area boxes overlapping by 50, with confidences 0.8 and 0.6, score 1.1 and
	/// 1.0. Since 50 ≥ 40, only the first is kept.
	/// </summary>
	public static void SuppressOverlaps ( List< Rectangle > rects, List< int > labels, List< double > confidences, double threshold, List< List< ClassifierCascade > > cascades, List< double > weights )
	{
		int count = rects.Count ;
		if ( count == 0 )
		{
			return ;
		}
		
		Rectangle[] rectArray = rects.ToArray () ;
		int[] labelArray = labels.ToArray () ;
		List< ClassifierCascade >[] cascadeArray = cascades.ToArray () ;
		double[] weightArray = weights.ToArray () ;
		double[] confidenceArray = confidences.ToArray () ;

		double[] scores = new double[ count ] ;
		// Pairwise intersection areas; memory grows with the square of the count.
		int[,] overlaps = new int[ count, count ] ;
		int[] order;
		for ( int current = 0 ; current < count ; current++ )
		{
			scores[ current ] = confidences[ current ] ;

			Rectangle currentRect = rectArray[ current ] ;

			// Each unordered pair is visited once and written to both halves of the matrix.
			for ( int other = current - 1 ; other >= 0 ; other-- )
			{
			 	Rectangle otherRect = rectArray[ other ] ;
				int overlap = IntersectionArea ( currentRect, otherRect ) ;
				overlaps[ other, current ] = overlap ;
				overlaps[ current, other ] = overlap ;

				if ( labelArray[ current ] == labelArray[ other ] )
				{
					int maxArea = Math.Max ( ColorExtractor.GetArea ( currentRect ),
							 ColorExtractor.GetArea ( otherRect ) ) ;
					// Each partner gains the overlap as a share of the larger area, weighted by
					// the other's confidence.
					scores[ current ] += overlap * confidences[ other ] / maxArea ;
					scores[ other ] += overlap * confidences[ current ] / maxArea ;
				}
			}
		}

		// SortIndices sorts ascending, so order[count - 1] holds the highest-scoring index.
		order = SortIndices ( scores ) ;

		rects.Clear () ;
		labels.Clear () ;
		cascades.Clear () ;
		weights.Clear () ;
 		confidences.Clear () ;

		// An entry of -1 in order marks a rectangle already suppressed by a higher-ranked one.
		for ( int rank = count - 1 ; rank >= 0 ; rank-- )
		{
			int best = order[ rank ] ;
			if ( best >= 0 )
			{
				rects.Add ( rectArray[ best ] ) ;
				labels.Add ( labelArray[ best ] ) ;
				cascades.Add ( cascadeArray[ best ] ) ;
				weights.Add ( weightArray[ best ] ) ;
				confidences.Add ( confidenceArray[ best ] ) ;

				for ( int lowerRank = rank - 1 ; lowerRank >= 0 ; lowerRank-- )
				{
					int candidate = order[ lowerRank ] ;
					if ( candidate >= 0 )
					{
						int minArea = Math.Min ( ColorExtractor.GetArea ( rectArray[ candidate ] ),
								 ColorExtractor.GetArea ( rectArray[ best ] ) ) ;
						// Suppression ignores labels, so boxes of different classes can remove
						// each other.
						if ( overlaps[ best, candidate ] >= OverlapThreshold * minArea )
						{
							order[ lowerRank ] = -1 ;
						}
					}
				}
			}
		}
	}

	public static int IntersectionArea ( Rectangle first, Rectangle second )
	{
		return ColorExtractor.GetArea ( Rectangle.Intersect ( first, second ) ) ;
	}

	/// <summary>
	/// Returns indices ordered by ascending value and also sorts the passed array in place;
	/// Array.Sort is unstable, so tied values come out in no fixed order.
	/// </summary>
	public static int[] SortIndices ( double[] values )
	{
		int[] indices = new int[ values.Length ] ;
		for ( int index = 0 ; index < indices.Length ; index++ )
		{
			indices[ index ] = index ;
		}
		Array.Sort ( values, indices ) ;
		return indices ;
	}

	/// <summary>
	/// Seeds are region-relative indices row * width + column, and their bytes start at stride *
	/// (top + row) + 3 * (left + column). Every pixel labelled foreground is appended to
	/// foregroundSeeds, while backgroundSeeds is not extended.
	/// </summary>
	public static void Watershed ( int left, int top, int width, int height, int stride, byte[] pixels, List< int > foregroundSeeds, List< int > backgroundSeeds )
	{ 
		List< int > candidates = new List< int >(8), candidateOffsets = new List< int >(8), candidateDirections = new List< int >(8) ;
		int[] dx, dy, pixelDx, pixelDy ;
		BuildNeighbourOffsets ( width, stride, 3, out dx, out dy, out pixelDx, out pixelDy ) ;
		int pixelCount = width * height;
		PriorityQueue queue = new PriorityQueue () ;

		QueueNode[] nodes = new QueueNode[ pixelCount ] ;
		short[] labels = new short[ pixelCount ] ;
		// All seeds are labelled before any neighbour is queued, so seeds next to seeds are not
		// queued.
		for ( int seed = 0 ; seed < foregroundSeeds.Count ; seed++ )
		{
			labels[ foregroundSeeds[ seed ] ] = LabelForeground ;
		}
		for ( int seed = 0 ; seed < backgroundSeeds.Count ; seed++ )
		{
			labels[ backgroundSeeds[ seed ] ] = LabelBackground ;
		}

		for ( int seed = 0 ; seed < foregroundSeeds.Count ; seed++ )
		{
			// With width 10, seed index 23 gives row 2 and column 3.
			int row = foregroundSeeds[ seed ] / width ;
			int column = foregroundSeeds[ seed ] % width ;
			int pixelOffset = stride * ( top + row ) + 3 * ( left + column ) ;
			int direction;

			for ( direction = 0 ; direction < 8 ; direction++ )
			{
				int neighbour = foregroundSeeds[ seed ] + dx[ direction ] + dy[ direction ] ;
				// The column test stops steps from wrapping across row ends; the index test covers
				// the top and bottom rows.
				if ( ( column + dx[ direction ] >= 0 ) && ( column + dx[ direction ] < width ) && ( neighbour >= 0 ) && ( neighbour < pixelCount ) )
				{
					EnqueueNeighbour ( neighbour, pixelOffset, direction, queue, nodes, labels, pixels, pixelDx, pixelDy ) ;
				}
			}
		}

		for ( int seed = 0 ; seed < backgroundSeeds.Count ; seed++ )
		{
			int row = backgroundSeeds[ seed ] / width ;
			int column = backgroundSeeds[ seed ] % width ;
			int pixelOffset = stride * ( top + row ) + 3 * ( left + column ) ;
			for ( int direction = 0 ; direction < 8 ; direction++ )
			{
				int neighbour = backgroundSeeds[ seed ] + dx[ direction ] + dy[ direction ] ;

				if ( ( column + dx[ direction ] >= 0 ) && ( column + dx[ direction ] < width ) && ( neighbour >= 0 ) && ( neighbour < pixelCount ) )
				{
					EnqueueNeighbour ( neighbour, pixelOffset, direction, queue, nodes, labels, pixels, pixelDx, pixelDy ) ;
				}
			}
		}

		while ( queue.Count > 0 )
		{
			int current = queue.Dequeue ().Index ;
			int row = current / width;
			int column = current % width;
			int pixelOffset = stride * ( top + row ) + 3 * ( left + column ) ;
			// LabelQueued here means no labelled neighbour has been seen yet.
			short label = LabelQueued ;
			candidateDirections.Clear () ;
			candidates.Clear () ;
			candidateOffsets.Clear () ;
			
			for ( int direction = 0 ; direction < 8 ; direction++ )
			{
				int neighbour = current + dx[ direction ] + dy[ direction ] ;

				if ( ( column + dx[ direction ] >= 0 ) && ( column + dx[ direction ] < width ) && ( neighbour >= 0 ) && ( neighbour < pixelCount ) )
				{
					// One labelled neighbour gives its label, and two different labels give a
					// boundary.
					if ( labels[ neighbour ] > 0 )
					{
						if ( label == LabelQueued)
						{
							label = labels[ neighbour ] ;
						}
						else if ( label != labels[ neighbour ] )
						{
							label = LabelConflict ;
						}
					}
					else if ( labels[ neighbour ] != LabelConflict )
					{
						// Unvisited and queued neighbours are collected, all measured from the
						// current pixel's bytes.
						candidates.Add ( neighbour ) ;
						candidateOffsets.Add ( pixelOffset ) ;
						candidateDirections.Add ( direction ) ;
					}
				}
			}

			// A boundary pixel does not spread, so regions stop where they meet.
			if ( label != LabelConflict )
			{
				for ( int candidate = 0 ; candidate < candidates.Count ; candidate++ )
				{
					EnqueueNeighbour ( candidates[ candidate ], candidateOffsets[ candidate ], candidateDirections[ candidate ], queue, nodes, labels, pixels, pixelDx, pixelDy ) ;
				}
			}

			// A pixel with no labelled neighbour keeps LabelQueued.
			labels[ current ] = label ;

			if ( label == LabelForeground )
			{
				foregroundSeeds.Add ( current ) ;
			}
		}
	}

	private static void BuildNeighbourOffsets ( int width, int stride, int bytesPerPixel, out int[] dx, out int[] dy, out int[] pixelDx, out int[] pixelDy )
	{
		// Direction d steps are 0 right, 1 down-right, 2 down, 3 down-left, 4 left, 5 up-left, 6
		// up, 7 up-right; odd directions are diagonal. dy and pixelDy move whole rows in index and
		// byte units.
		dx = new int[] { LabelForeground, LabelForeground, LabelNone, LabelConflict, LabelConflict, LabelConflict, LabelNone, LabelForeground };
		dy = new int[] { LabelNone, width, width, width, LabelNone, -width, -width, -width } ;
		pixelDx = new int[] { bytesPerPixel, bytesPerPixel, LabelNone, -bytesPerPixel, -bytesPerPixel, -bytesPerPixel, LabelNone, bytesPerPixel } ;
		pixelDy = new int[] { LabelNone, stride, stride, stride, LabelNone, -stride, -stride, -stride };
	}

	private static void EnqueueNeighbour ( int neighbour, int pixelOffset, int direction, PriorityQueue queue, QueueNode[] nodes, short[] labels, byte[] pixels, int[] pixelDx, int[] pixelDy )
	{
		// Byte offset of the neighbour pixel, reached by the same direction step in byte units.
		int neighbourOffset = pixelOffset + pixelDx[ direction ] + pixelDy[ direction ] ;
		
		// Blue is at +0, green at +1 and red at +2; channel differences of 10, 20 and 30 there
		// give 30·0.3 + 20·0.59 + 10·0.11 = 21.9.
		float difference = Math.Abs ( pixels[ pixelOffset + 2 ] - pixels[ neighbourOffset + 2 ] ) * RedWeight +
				Math.Abs ( pixels[ pixelOffset + 1 ] - pixels[ neighbourOffset + 1 ] ) * GreenWeight +
				Math.Abs ( pixels[ pixelOffset ] - pixels[ neighbourOffset ] ) * BlueWeight ;

		// The node is built after the diagonal scaling, so it carries the scaled difference.
		// The same scaled value is used in the comparison below.
		if ( direction % 2 == LabelForeground )
		{
			difference *= DiagonalFactor;
		}
		QueueNode node = new QueueNode ( neighbour, difference );

		// An unvisited pixel is queued and remembered so its priority can be lowered later.
		if ( labels[ neighbour ] == 0 )
		{
			queue.Enqueue ( node );
			nodes[ neighbour ] = node ;
			labels[ neighbour ] = LabelQueued;
			return;
		}

		// A queued pixel is requeued only when reached more cheaply; labelled and boundary pixels
		// are left alone.
		if ( ( labels[ neighbour ] == LabelQueued) && ( difference < nodes[ neighbour ].Value ) )
		{
			queue.Remove ( nodes[ neighbour ] ) ;
			nodes[ neighbour ] = node ;
			queue.Enqueue ( node ) ;
		}
	}
}
