/*
 * Searches for the best weak feature by seeding and expanding. It first narrows the non-excluded
 * classifiers to the best SeedsCount × MaxIterations candidates, then repeatedly takes the best
 * few as seeds and scans their neighborhoods for new candidates. TakeSeeds moves seeds from
 * BaseFeatures into SelectedFeatures. ExpandSeeds adds the winner of each neighborhood scan back
 * to BaseFeatures and to _newSeeds, so later iterations can pick expanded features as seeds. The
 * result is the better of the best new seed and the best selected seed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
public class SeedExpandingSearch : ParallelBoostTrainer {
	#region Поля
	private readonly int _maxIterations; // Максимальная число итераций расширения
	private readonly int _seedsCount; // Число сидов
	private readonly int _maxCellsCount; // Максимальная число точек в признаке
	public List<LayerStack> BaseFeatures = new List<LayerStack>(); // Базовые индексы признака
	public List<LayerStack> SelectedFeatures = new List<LayerStack>(); // Индексы - новые сиды
	private readonly List<LayerStack> _seeds = new List<LayerStack>(); // Базиовые индексы к обработке
	private readonly List<LayerStack> _candidates = new List<LayerStack>();
	private readonly List<LayerStack> _newSeeds = new List<LayerStack>();
	#endregion

	// Конструктор
	public SeedExpandingSearch( TrainingSettings settings, IMixtureScorer scorer ) : base( settings, scorer ) {
		_maxIterations = settings.MaxIterationsSeedExpand;
		_seedsCount = settings.SeedsCount;
		_maxCellsCount = settings.MaxCellsCountInFeature;
	}
	// Получение новых сидов
	private void TakeSeeds( SampleCollection samples ) {
		_seeds.Clear();
		// With too few features left, no seeds are taken and the expansion that follows does
		// nothing.
		if( BaseFeatures.Count < _seedsCount )
			return;
		var temp = FindTopFeatures( BaseFeatures, samples, _seedsCount );
		for( int j = 0; j < _seedsCount; j++ ) {
			var item = temp[j];
			int pos = item.Position;
			var index = item.Feature;
			_seeds.Add( index );
			// Positions arrive in descending order from FindTopFeatures, so each RemoveAt leaves
			// the positions still to be removed untouched.
			BaseFeatures.RemoveAt( pos );
			SelectedFeatures.Add( index );
		}
	}
	// Добавить в новые сиды
	private void AddBestCandidate( SampleCollection samples ) {
		// An empty or non-improving candidate set gives null and adds nothing; the candidate list
		// is cleared either way.
		var newSeed = SelectBestClassifier( _candidates, samples, out var _ );
		if( newSeed != null ) {
			BaseFeatures.Add( newSeed );
			_newSeeds.Add( newSeed );
		}
		_candidates.Clear();
	}
	// Расширение сидов
	private void ExpandSeeds( SampleCollection samples ) {
		var trainImage = samples.FirstOrDefault( ti => ti.IsTrain );
		if( trainImage == null ) throw new NullReferenceException( "trainImage == null" );
		var feature = trainImage.TrainingFeature;
		if( feature == null ) throw new NullReferenceException( "trainingFeature == null" );
		// Each seed runs three scans: nearest, farthest, and between it and every earlier seed.
		// Each scan contributes at most one new feature, and the between scan pools all pairs into
		// one candidate set.
		for( int j = _seeds.Count - 1; j >= 0; j-- ) {
			var index = _seeds[j];
			// Ближайшие
			Neighborhood.BeginNearest( index );
			while( true ) {
				var ind = Neighborhood.Next();
				if( ind == null ) break;
				feature.Reset( ind );
				_candidates.Add( ind );
			} // while( true )
			AddBestCandidate( samples );
			// Дальние
			Neighborhood.BeginFarthest( index, _maxCellsCount );
			while( true ) {
				var ind = Neighborhood.Next();
				if( ind == null ) break;
				feature.Reset( ind );
				_candidates.Add( ind );
			} // while( true )
			AddBestCandidate( samples );
			// Расширение
			for( int n = j - 1; n >= 0; n-- ) {
				var index1 = _seeds[n];
				Neighborhood.BeginBetween( index, index1, _maxCellsCount );
				var ind = Neighborhood.Next();
				while( ind != null ) {
					feature.Reset( ind );
					_candidates.Add( ind );
					ind = Neighborhood.Next();
				} // while( ind != null )
			} // for( n )
			AddBestCandidate( samples );
		} // for( j )
	}
	// Полный выбор всех базовых индексов
	private void SelectInitialFeatures( SampleCollection samples ) {
		BaseFeatures.Clear();
		foreach( var item in Classifiers ) {
			if( !Neighborhood.IsExcluded( item ) )
				BaseFeatures.Add( item );
		}
		// For example, 3 seeds and 4 iterations need at least 12 usable features, otherwise the
		// search stops with an exception.
		int count = _seedsCount * _maxIterations;
		if( BaseFeatures.Count < count ) throw new Exception( "AllBaseFIndexes.Count < maxSeedCount" );
		var res = FindTopFeatures( BaseFeatures, samples, count );
		BaseFeatures.Clear();
		foreach( var item in res ) BaseFeatures.Add( item.Feature );
	}
	// Ищет базовые признаки.
	protected override LayerStack SelectClassifier( SampleCollection samples, out double score ) {
		SelectInitialFeatures( samples );
		SelectedFeatures.Clear();
		for( int j = 0; j < _maxIterations; j++ ) {
			TakeSeeds( samples );
			ExpandSeeds( samples );
		}
		var first = SelectBestClassifier( _newSeeds, samples, out var value1 );
		var second = SelectBestClassifier( SelectedFeatures, samples, out var value2 );
		// Восстановить сиды
		foreach( var item in _newSeeds ) BaseFeatures.Add( item );
		// Выбор
		_newSeeds.Clear();
		if( first == null ) { score = value2; return second; }
		// Ties go to the selected seeds because the comparison is strict.
		if( second == null || IsBetter( value1, value2 ) ) { score = value1; return first; }
		
		score = value2;
		return second;
	}
}
