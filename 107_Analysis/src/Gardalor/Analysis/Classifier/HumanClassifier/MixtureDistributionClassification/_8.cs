/*
 * Declares the shared enums, plain data structs and interfaces that the analysis, clustering and
 * indexing code is built from. The enums name the values a mixture distribution can describe,
 * camera and plane directions, the clustering methods and the kinds of index structure.
 * IIndexateStructureFabric ties the search-structure contracts together: Initialize receives an
 * IObjectComparer and an index creator, and its getters hand out a builder, an async builder, two
 * blocking searchers, a saver and a loader. Comparers measure the distance between two objects,
 * and serializators turn objects into strings and back so that loaders and savers can work with
 * streams.
 */
using Gardalor;
using Gardalor.Analysis.SearchStructures.IndexatingField;
using Gardalor.Analysis.SearchStructures.IndexatingTree;
using Gardalor.Analysis.SearchStructures.IndexatingTree.MultiIndexTree;
using Gardalor.Analysis.SearchStructures.SearchInterfaces;
using System;
using System.Collections.Generic;
using System.IO;

public struct ClusterObject
{
	public int ObjectId;
	public int ClusterId;
	public ClassifierNode Payload;
}
public interface IProcessingContext
{
	IObjectList GetObjectList();
	IFrameProcessor GetFrameProcessor();
}
namespace Gardalor.Analysis.Classifier.HumanClassifier.MixtureDistributionClassification
{
	public enum DistributedColorValue
	{
		X,
		Y,
		R,
		G,
		B,
		/// <summary>
		/// COUNT comes after the five real members, so its integer value is 5, the number of colour
		/// values.
		/// </summary>
		COUNT
	}
	public enum DistributedValue
	{
		Height,
		Width,
		MiddleX,
		MaxY,
		/// <summary>
		/// COUNT has the value 4, the number of shape values above it.
		/// </summary>
		COUNT
	}
}
namespace Gardalor.Analysis.Probability
{
	/// <summary>
	/// Both direction enums list their members in the same order, so matching members share the
	/// integers 0 to 3.
	/// </summary>
	public enum CameraDirectionType
	{
		Right,
		Forward,
		Left,
		Backward
	}
	public enum PlanDirectionType
	{
		Right,
		Up,
		Left,
		Down
	}
}
namespace Gardalor.Analysis.Clustering
{
	public enum ClusterizationMethod
	{
		Alexey,
		MixtureDisribution,
		MotionObject,
		MotionObjectWithBackgroundRemoving,
		AlexeyDarkColors,
		// MotionClusterer's methods (the hue and value peaks of each region; the same with dark colours kept) and
		// the one the indexers ask for.
		Galmetra,
		GalmetraDarkColors,
		Centroids
	}
}
namespace Gardalor.Analysis.SearchStructures
{
	public enum IndexateStructureType
	{
		Sash,
		MuliIndexTree,
		IndexatingField,
		/// <summary>
		/// COUNT has the value 3, the number of structure kinds.
		/// </summary>
		COUNT
	}
	/// <summary>
	/// Carries an object together with the same id, timestamp and channel that
	/// IObjectIndexQueue.PushObject takes.
	/// </summary>
	internal struct ObjectWithTime<T>
	{
		public T Obj;
		public Guid Id;
		public DateTime TimeStamp;
		public Guid ChannelId;
	}
	public struct QuickIndexingParams<T>
	{
		public bool UniqueStructure;
		public IObjectComparer<T> Comparer;
		public IndexateStructureType StructureType;
		public bool NeedSaveLoad;
	}
}
namespace Gardalor.Analysis.SearchStructures.IndexatingField
{
	public struct Element<T>
	{
		public T Value;
		public int NodeIndex;
	}
	public struct Node<T>
	{
		public int Index;
		public T CentralValue;
	}
}
namespace Gardalor.Analysis.SearchStructures.IndexatingTree
{
	/// <summary>
	/// Serializable lets the runtime serialize this struct, but only if the element type and the
	/// IndexNode&lt;T&gt; items in Children can be serialized too.
	/// </summary>
	[Serializable]
	public struct IndexNodeInfo<T>
	{
		public double BranchSimilarValue;
		public List<IndexNode<T>> Children;
		public bool HasObject;
		public int Index;
		public T ContainedObject;
	}
}
namespace Gardalor.Analysis.SearchStructures.IndexatingTree.MultiIndexTree
{
	internal struct NodeWithDistance<T>
	{
		public IndexNode<T> Node;
		public double Distance;
	}
}
namespace Gardalor.Analysis.SearchStructures.SearchInterfaces
{
	/// <summary>
	/// The out modifier makes T covariant, so an extractor of a derived type can be used where a
	/// base type is expected.
	/// </summary>
	internal interface IIndexExtractor<out T>
	{
		T GetSpecificObject(global::AbstractIndex abstractIndex, out bool isDrawn);
	}
	/// <summary>
	/// The in modifier makes T contravariant, so a builder for a base type can accept derived
	/// elements.
	/// </summary>
	public interface IIndexStructureBuilder<in T>
	{
		List<int> AddObjectAndReturnIndexes(T element);
	}
	public interface IIndexateStructureFabric<T> : IDisposable
	{
		IIndexStructureBuilder<T> GetBuilder();
		AsyncStructureBuilder<T> GetAsyncBuilder();
		BlockingStructureSearcher<T> GetBlockedSearcher();
		BlockingStructureSearcher<T> GetBlockedBruteForceSearcher();
		BlockingStructureSaver<T> GetBlockedSaver();

		IIndexateStructureLoader<T> GetLoader();

		void Initialize(IObjectComparer<T> comparer, global::CountedBase indexCreator);
	}
	public interface IIndexateStructureLoader<T>
	{
		/// <summary>
		/// Load reports through its bool whether it read a structure from the stream.
		/// </summary>
		bool Load(Stream loadStream, IObjectSerializator<T> serializator);
	}
	public interface IIndexateStructureSaver<T>
	{
		void Save(Stream saveStream, IObjectSerializator<T> serializator);

		string DefaultFileName
		{
			get;
		}
	}
	public interface IObjectComparer<in T>
	{
		double SimilarValue
		{
			get;
		}

		/// <summary>
		/// Takes the object being compared first and the pattern object second.
		/// </summary>
		double GetDistance(T comparedObject, T patternObject);
	}
	public interface IObjectSerializator<T>
	{
		string GetObjectString(T obj);

		T GetDeserializedObject(string str);
	}
	public interface ISearchEngine<in T>
	{
		List<int> FindSimilarObjectsIndexes(T element);
	}
}
