/*
 * Adds a neural-network filter to cross-camera tracking search. A sample index, given either
 * serialized or as an object, is turned into object clusters. If the base worker's input
 * processing returns true, each result's index is clustered the same way and compared with the
 * sample clusters. A result is dropped when the network's first output is below 0.5. Filtering is
 * skipped when the model failed to load or no sample has been set.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Gardalor.Analysis.NeuroTracking;
using Gardalor.Archiving;

namespace Gardalor.Analysis.CrossCameraTracking
{
    public class NeuroTrackingSearchWorker : CrossCameraTrackingSearchWorker
    {
        public byte[] SerializedSampleIndex
        {
            set
            {
                sampleIndex = ( MacroscopIndex )
                    IndexSerializer.GetInstance().Deserialize( value );
                // Both setters rebuild sampleClusters, so the clusters follow the latest sample.
                AssignSampleClusters();
            }
        }

        public MacroscopIndex SampleIndex
        {
            get { return sampleIndex; }
            set
            {
                sampleIndex = value;
                AssignSampleClusters();
            }
        }

        private void AssignSampleClusters()
        {
            var sampleClusters =
                ClusterBuilder.BuildObjectClusters( sampleIndex, Guid.Empty );
            this.sampleClusters = sampleClusters;
        }

        public NeuroTrackingSearchWorker()
        {
            String nnConfigPath =
                Path.Combine(
                    Path.GetDirectoryName(
                        AppInfo.GetExecutablePath()),
                        @"tnn.np4" );

            _neuralNetwork = new NeuralNetworkPredictor();
            // If the model fails to load from tnn.np4 beside the executable, the network is left
            // null, which disables filtering.
            if (!_neuralNetwork.LoadModel( nnConfigPath ) )
                _neuralNetwork = null;
        }

        protected override bool ProcessInputObjects()
        {
            var processResult = base.ProcessInputObjects();

            if ( processResult
                && null != _neuralNetwork && null != sampleClusters )
            {
                ProcessWithNN( _inputArchiveFramePartResults );
            }

            return processResult;
        }

        private void ProcessWithNN( List<ArchiveFramePartResult> results )
        {
            // Walks backwards so that RemoveAt never shifts a result that has not yet been
            // visited.
            for ( var i = results.Count - 1; i >= 0; --i )
            {
                var queryClusters = ClusterBuilder.BuildObjectClusters(
                    ( MacroscopIndex ) IndexSerializer.GetInstance().Deserialize(
                        results[ i ].FramePart.index ),
                    Guid.Empty );

                double[] x2 = VectorMath.ToVector(
                    VectorMath.CompareClusters(
                                 sampleClusters,
                                 queryClusters,
                                 0d ) );

                double[] output = _neuralNetwork.Predict( x2 );

                // Results with output below 0.5 are removed: 0.49 drops the result, while 0.5
                // keeps it.
                if ( 0.5 > output[ 0 ] )
                {
                    results.RemoveAt( i );
                    continue;
                }
            }
        }

        private INeuralNetwork _neuralNetwork;
        private MacroscopIndex sampleIndex;
        private ObjectClusters sampleClusters;
    }
}
