using System;
using System.Collections.Generic;
using Gardalor;

internal class FragmentsReceiver : IFragmentsReceiver
{
    #region Поля и конструкторы.

    private readonly IArchiveIntervalsStorage _intervalsStorage;

    public FragmentsReceiver(IArchiveIntervalsStorage intervalsStorage)
    {
        _intervalsStorage = intervalsStorage;
    }

    #endregion

    #region Открытые методы.

    /// <summary>
    /// Получение последовательности фрагментов по интервалам из хранилища.
    /// Якорь (FrameWithDepends) фрагмента не заполняется.
    /// </summary>
    /// <param name="channelId"> Идентификатор канала. </param>
    /// <param name="start"> Начало интервала. </param>
    /// <param name="end"> Конец интервала. </param>
    /// <param name="count"> Требуемое число фрагментов. Не реализовано. </param>
    /// <param name="authInfo"> Параметры авторизации. </param>
    /// <returns> Последовательность фрагментов. </returns>
    public List<Gardalor.Archiving.VideoFragment> GetOriginalFragments(Guid channelId, DateTime start, DateTime end, int count,
                                                           AuthInfo authInfo)
    {
        var fragments = new List<Gardalor.Archiving.VideoFragment>();
        // Every stored interval becomes a fragment, whatever its channel and whether or not it
        // lies between start and end.
        foreach (ChannelArchiveInterval interval in _intervalsStorage.GetIntervals())
        {
        // Each fragment gets a new random Guid, so repeated calls give different ids for the same
        // interval.
        fragments.Add(new Gardalor.Archiving.VideoFragment(
        Guid.NewGuid(),
        new Gardalor.Archiving.FrameLink(channelId, interval.GetStart(), null),
        new Gardalor.Archiving.FrameLink(channelId, interval.GetEnd(), null),
                Gardalor.NewArchive.FragmentTypes.None));
        }
        return fragments;
    }

    #endregion
}
