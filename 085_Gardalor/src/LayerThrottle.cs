using System;
using StorageDescription = ArchiveMediaDescriptionKey; // the thinning layer key of a stream under its built name

//дроссель
internal class LayerThrottle
{
    /// <summary>
    /// Lower bound on the fps, so a rate of zero gives a gap of 1e8 seconds instead of dividing by
    /// zero.
    /// </summary>
    private const Double MinFps = 0.000000010;
    private readonly IRecordLookup _ruleProvider;
    /// <summary>
    /// Time of the last accepted frame, kept per layer.
    /// </summary>
    private readonly System.Collections.Concurrent.ConcurrentDictionary<StorageDescription, DateTime> _lastTimes;

    public LayerThrottle(IRecordLookup thinningRuleProvider)
    {
        if (thinningRuleProvider == null) throw new ArgumentNullException("thinningRuleProvider");
        _ruleProvider = thinningRuleProvider;

        _lastTimes = new System.Collections.Concurrent.ConcurrentDictionary<StorageDescription, DateTime>();
    }

    public bool ShouldAccept(ThrottleRequest stream)
    {
        var storage = stream.Segment;

        //Выясняем какой слой прореживания проигрывается
        var currentPrecDescr = _ruleProvider.FindRecordByKey(storage);

        //Если архив не проецессится вообще, то не дросселируем (из него всё равно ничего не будет прочитано)
        if (!currentPrecDescr.IsEnabled) return true;

        //Если данные будут читаться по нормализованным счётчикам до конца архива (до его нормализованного конца), то не дросселируем
        if (stream.skipThrottle)
            return true;

        //Дросселируем по необходимому fps
        return ShouldAcceptByFps(storage, currentPrecDescr, stream);
    }

    private Boolean ShouldAcceptByFps(StorageDescription storage, ThinningLayer pd, ThrottleRequest stream)
    {
        // В такой ситуации когда словарь без блокировок - мы молча добавляем того кто (того кого), с тем кем (чем) попробовали прочитать
        // Когда его там нет - добавили его, когда есть - пришло время дросселировать
        DateTime lastTime;
        // The first frame for a layer is always accepted and starts its timing.
        if (!_lastTimes.TryGetValue(storage, out lastTime))
        {
            RememberTime(storage, stream);
            return true;
        }

        //Сколько секунд должно пройти между кадрами
        var delaySecondsFromFps = 1.0 / Math.Max(pd.RequiredFps, MinFps);
        var result = (stream.requestTime - lastTime).TotalSeconds >= delaySecondsFromFps;

        // Only accepted frames move the reference time, so rejected frames do not push the next
        // one back.
        if (result)
            RememberTime(storage, stream);

        return result;
    }

    private void RememberTime(StorageDescription storage, ThrottleRequest stream)
    {
        _lastTimes[storage] = stream.requestTime;
    }
}
