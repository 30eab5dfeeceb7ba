/*
 * Result holding the ids of records found similar. The set passed in is stored and exposed
 * directly, not copied, so changes to it show through the property.
 */
using System;
using System.Collections.Generic;

namespace FaceRecognition.Commands
{
    /// <summary>
    /// Cодержит список индексов похожих на найденый
    /// </summary>
    [Serializable]
    [GardalorSerializable]
    public sealed class FindSimilarRecordsCommandResult : FaceCommandResult
    {
        /// <summary>
        /// A HashSet keeps each record id at most once, and checking whether a given record matched
        /// is a constant-time lookup on average.
        /// </summary>
        private readonly HashSet<Guid> _similarRecordsIds;
        public FindSimilarRecordsCommandResult(HashSet<Guid> similarRecordsIds,
            bool isCommandFail = false, bool isModuleLoadingFail = false, string errorMessage = null) : base(isCommandFail, isModuleLoadingFail, errorMessage)
        {
            _similarRecordsIds = similarRecordsIds;
        }

        /// <summary>
        /// Список индексов похожих на найденый
        /// </summary>
        public HashSet<Guid> SimilarRecordsIds
        {
            get { return _similarRecordsIds; }
        }
    }
}
