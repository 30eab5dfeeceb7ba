using System;
using System.Collections.Generic;
using Gardalor.Commands.CommandAttributes;

namespace FaceRecognition.Commands
{
	/// <summary>
	/// Search request over archived face events. It compares Index against stored faces that fall
	/// between FromTimeUtc and ToTimeUtc.
	/// </summary>
	[Serializable]
    [GardalorSerializable]
    public sealed class FindFaceCommand : FaceCommand
    {
        public readonly byte[] Index;
        public readonly int EventCount; //счетчик количество событий
        public readonly DateTime FromTimeUtc; //начало времени в utc
        public readonly DateTime ToTimeUtc; //конец времени в utc
        public readonly bool SortByDesc; //порядок сортировки
        /// <summary>
        /// The constructor stores this list as given. An empty list means the search covers every
        /// channel.
        /// </summary>
        public readonly List<Guid> Channels; //группы каналов, на которых мы будем искать индексы, если пустой, то во всех каналах
        public readonly int Threshold; //порог схожести для алгоритма распознавания

        public FindFaceCommand(byte[] index, int eventCount, DateTime fromTimeUtc, DateTime toTimeUtc, bool sortByDesc, List<Guid> channels, int threshold)
        {
            Index = index;
            EventCount = eventCount;
            FromTimeUtc = fromTimeUtc;
            ToTimeUtc = toTimeUtc;
            SortByDesc = sortByDesc;
            Channels = channels;
            Threshold = threshold;
        }
    }
}
