/*
 * Command asking for records whose indexes resemble the given compressed face indexes, with a
 * minimum similarity percent; both values are stored as passed, the list by reference.
 */
using System;
using System.Collections.Generic;
using Gardalor.Commands.CommandAttributes;
using FaceRecognition.Common;

namespace FaceRecognition.Commands
{
    /// <summary>
    /// Команда ищет индексы схожие с переданными
    /// </summary>
    [Serializable]
    [GardalorSerializable]
    public class FindSimilarRecordsCommand : FaceCommand
    {
        public readonly IReadOnlyList<FaceCompressedIndex> Indexes;
        public readonly int MinSimilarityPercent;

        public FindSimilarRecordsCommand(IReadOnlyList<FaceCompressedIndex> indexes, int minSimilarityPercent)
        {
            Indexes = indexes;
            MinSimilarityPercent = minSimilarityPercent;
        }
    }
}
