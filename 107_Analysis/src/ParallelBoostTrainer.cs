/*
 * Picks the lowest-scoring weak features from a candidate list, splitting the scan across worker
 * threads when more than one thread is configured. Each worker evaluates a contiguous slice of the
 * list and appends its winner, or its sorted top entries, to the shared _bestFeatures list under a
 * lock. The caller joins every thread and then reduces that list. Each selection method clears the
 * list first, so selections must not run concurrently on one instance. Lower scores are better,
 * and TotalWeight is the starting bound that any accepted score must strictly beat.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
public abstract class ParallelBoostTrainer : BoostTrainer {
	#region Поля
	private readonly int _threadsCount; // Число потоков
	/// <summary>
	/// Shared result list, written by workers under its own lock and read only after all threads
	/// have joined.
	/// </summary>
	private readonly List<ScoredFeature> _bestFeatures = new List<ScoredFeature>();
	protected struct ScoredFeature {
		public readonly double Score; // Value
		public readonly LayerStack Feature; // Index
		/// <summary>
		/// Index of the feature within the scanned list; FindTopFeatures sorts by it so callers can
		/// remove the chosen entries from that list.
		/// </summary>
		public int Position;
		public ScoredFeature( double score, LayerStack feature, int position ) {
			Score = score;
			Feature = feature;
			Position = position;
		}
		public ScoredFeature( double score, LayerStack feature ) {
			Score = score;
			Feature = feature;
			Position = 0;
		}
	}
	#endregion
	// Конструктор.
	protected ParallelBoostTrainer( TrainingSettings settings, IMixtureScorer scorer ) : base( settings ) {
		_threadsCount = settings.ThreadsCount;
		Scorer = scorer;
	}

	#region Потоки
	private struct ScanRange {
		public readonly SampleCollection Context;
		public readonly List<LayerStack> Features;
		public readonly int StartIndex;
		public readonly int Count;
		/// <summary>
		/// Number of entries FindTopInRange keeps; it defaults to 1 and is raised only by
		/// FindTopFeatures.
		/// </summary>
		public int TopCount;
		public ScanRange( SampleCollection context, List<LayerStack> features, int startIndex, int count ) {
			Context = context;
			Features = features;
			StartIndex = startIndex;
			Count = count;
			TopCount = 1;
		}
	}
	/// <summary>
	/// A slice with no feature better than TotalWeight, including an empty slice, still reports a
	/// null feature scored at TotalWeight, which the reduction never picks because the comparison
	/// is strict.
	/// </summary>
	private void FindBestInRange( object state ) {
		var inputObj = (ScanRange)state;
		var baseIndexes = inputObj.Features;
		var windowData = inputObj.Context;
		int startPos = inputObj.StartIndex;
		int countItems = inputObj.Count;
		LayerStack baseIndex = null;
		double value_ = TotalWeight;
		{ // Фильтр
			int stopPos = startPos + countItems;
			for( int j = startPos; j < stopPos; j++ ) {
				var index = baseIndexes[j];
				var tmp_ = Evaluate( index, windowData );
				if( IsBetter( tmp_, value_ ) ) {
					value_ = tmp_;
					baseIndex = index;
				}
			} // for( j )
		} // Фильтр
		var feature = new ScoredFeature( value_, baseIndex );
		lock( _bestFeatures ) _bestFeatures.Add( feature );
	}
	private void FindTopInRange( object state ) {
		var inputObj = (ScanRange)state;
		var baseIndexes = inputObj.Features;
		var windowData = inputObj.Context;
		int startPos = inputObj.StartIndex;
		int countItems = inputObj.Count;
		int stopPos = startPos + countItems;
		int featureCount = inputObj.TopCount;
		var bestValues = new double[featureCount];
		for( int j = 0; j < featureCount; j++ )
			bestValues[j] = TotalWeight;
		var bestIndexes = new int[featureCount];
		for( int j = startPos; j < stopPos; j++ ) {
			LayerStack index = baseIndexes[j];
			double curValue = Evaluate( index, windowData );
			// Insertion into an array kept in ascending score order: with bestValues [5, 8, 9] and
			// a score of 6, slot 1 is the first one beaten, so 8 and 9 shift right, 9 drops off,
			// and the result is [5, 6, 8].
			for( int n = 0; n < featureCount; n++ ) {
				if( IsBetter( curValue, bestValues[n] ) ) {
					for( int k = featureCount - 1; k >= n + 1; k-- ) {
						bestValues[k] = bestValues[k - 1];
						bestIndexes[k] = bestIndexes[k - 1];
					}
					bestValues[n] = curValue;
					// Stores j itself, an index into the whole list rather than an offset within
					// the slice.
					bestIndexes[n] = j;
					break;
				}
			} // for( int n )
		}
		lock( _bestFeatures ) {
			for( int j = 0; j < featureCount; j++ ) {
				var feature = new ScoredFeature( bestValues[j], baseIndexes[bestIndexes[j]], bestIndexes[j] );
				_bestFeatures.Add( feature );
			} // for( j )
		}
	}
	private bool UseSingleThread( List<LayerStack> features ) {
		return _threadsCount < 2;
	}
	#endregion
	// Один базовый признак.
	protected override LayerStack SelectBestClassifier( List<LayerStack> features, SampleCollection samples, out double score ) {
		_bestFeatures.Clear();
		if( UseSingleThread( features ) )
			return base.SelectBestClassifier( features, samples, out score );
		// Быстрый выбор
		var threads = new Thread[_threadsCount];
		int pos = 0;
		for( int j = 0; j < _threadsCount; j++ ) {
			// Ceiling division makes the slices cover every feature: 10 features on 4 threads give
			// slices of 3, 3, 3 and 1, while 5 features give 2, 2, 1 and an empty slice.
			int delta = ( features.Count + _threadsCount - 1 ) / _threadsCount;
			delta = Math.Min( delta, features.Count - pos );
			var th = new Thread( FindBestInRange ) { IsBackground = true };
			threads[j] = th;
			var inputObj = new ScanRange( samples, features, pos, delta );
			th.Start( inputObj );
			pos += delta;
		} // for( j )
		// All threads must finish before _bestFeatures is read, otherwise results still being
		// added would be missed.
		for( int j = 0; j < _threadsCount; j++ ) threads[j].Join();
		LayerStack baseIndex = null;
		double value_ = TotalWeight;
		// Entries arrive in thread completion order, so among equal scores the one added first
		// wins.
		foreach( var item in _bestFeatures ) {
			if( IsBetter( item.Score, value_ ) ) {
				baseIndex = item.Feature;
				value_ = item.Score;
			}
		}
		score = value_;
		return baseIndex;
	}
	// N базовых признаков.
	protected ScoredFeature[] FindTopFeatures( List<LayerStack> features, SampleCollection samples, int count ) {
		_bestFeatures.Clear();
		if( UseSingleThread( features ) ) {
			var inputObj = new ScanRange( samples, features, 0, features.Count ) { TopCount = count };
			FindTopInRange( inputObj );
		}
		else { // Быстрый выбор
			var threads = new Thread[_threadsCount];
			int pos = 0;
			int delta = ( features.Count + _threadsCount - 1 ) / _threadsCount;
			for( int j = 0; j < _threadsCount; j++ ) {
				int delta_ = Math.Min( delta, features.Count - pos );
				var th = new Thread( FindTopInRange ) { IsBackground = true };
				threads[j] = th;
				var inputObj = new ScanRange( samples, features, pos, delta_ ) {
					TopCount = count
				};
				th.Start( inputObj );
				pos += delta_;
			}
			for( int j = 0; j < _threadsCount; j++ ) threads[j].Join();
		}
		var temp = _bestFeatures.ToArray();
		// CompareByScore orders entries by ascending score, so the first count entries are the
		// best overall.
		Array.Sort( temp, CompareByScore );
		var res = new ScoredFeature[count];
		for( int j = 0; j < count; j++ ) res[j] = temp[j];
		// Reorders the chosen entries by descending Position, so removing them one by one with
		// RemoveAt keeps each remaining position valid.
		Array.Sort( res, ( ScoredFeature feat1, ScoredFeature feat2 ) => feat2.Position - feat1.Position );
		return res;
	}
	// Добавить базовый признак в обучающее изображение.
	protected override void ApplyClassifier( Classifier2 classifier, LayerStack feature, ref SampleCollection samples, double weight ) {
		Scorer.TryUpdate( classifier, feature, ref samples, true );
	}
	// Менее текущей лучшей.
	protected override bool IsBetter( double value, double best ) {
		return value < best;
	}
	private int CompareByScore( ScoredFeature first, ScoredFeature second ) {
		if( IsBetter( second.Score, first.Score ) ) return +1;
		if( IsBetter( first.Score, second.Score ) ) return -1;
		return 0;
	}
}
