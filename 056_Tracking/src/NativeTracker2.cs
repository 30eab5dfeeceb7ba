using System;
using Gardalor.Analysis;
using Gardalor.Analysis.TrackerNS;

/// <summary>
/// Основные методы для работы с dll.
/// </summary>
public static class NativeTracker2
{
    /// <summary>
    /// Функция инициализации библиотеки.
    /// </summary>
    public static void VerifyLibraryInit()
    {
        try
        {
            // May throw EntryPointNotFoundException or DllNotFoundException when rcore64.dll or
            // its export is missing; these propagate unchanged to the caller.
            ChannelErrors error = NativeMethods.GetInitError();

            if (error != ChannelErrors.None)
            {
                // The error is reported to the library before throwing, so the library sees the
                // failure even though the caller gets an exception.
                NativeMethods.ReportInitError((int) error);
                throw new ApplicationException("Ошибка инициализации трекинга " + error);
            }
        }
        catch (EntryPointNotFoundException)
        {
            throw;
        }
        catch (Exception)
        {
            throw;
        }
    }

    /// <summary>
    /// Создание канала.
    /// </summary>
    /// <param name="handle">Дескриптор канала</param>
    /// <param name="width">Ширина изображения</param>
    /// <param name="height">Высота изображения</param>
    /// <param name="internalImage">Использовать ли внутренний буфер для хранения кадра,
    /// в этом случае dllTrack сам создаст буфер и будет копировать туда кадры.
    /// Использование внутреннего буфера медленее из за копирования.</param>
    /// <param name="debugIface">Возвращать ли в структуре Результат содержимое изображения и предварительной обработки.</param>
    public static void CreateChannel(ref IntPtr handle, int width, int height, bool internalImage,
        bool debugIface)
    {
        // Handle is cleared before creation; an existing channel in it is not reused.
        NativeMethods.ClearChannelHandle(ref handle);

        var options = new ChannelOptions();

        // Always channel 0; each handle is a separate channel.
        options.channelNumber = 0;
        options.height = height;
        options.width = width;
        options.internalImage = internalImage ? 1 : 0;
        options.debugIface = debugIface ? 1 : 0;

        ChannelErrors error = NativeMethods.CreateChannelNative(ref handle, ref options);
        if (error != ChannelErrors.None)
            throw new Exception("Не удалось инициализировать канал. Код ошибки " + error);
    }

    /// <summary>
    /// Внутренняя функция получения и преобразования результата.
    /// </summary>
    static void GetResult(
        ref IntPtr handle,
        long time,
        bool needAllTracksOnClose,
        RecogResult res,
        bool needAllTracksRt)
    {
        // Groups, blobs and contour points are read back in a fixed sequence over the same handle;
        // reordering the calls changes what each call returns.
        var cnt = new GroupsCount
                  {
                      needCheckCallbackParams = needAllTracksOnClose ? 1 : 0
                  };

        NativeMethods.GetGroupsCount(ref handle, ref cnt);
        res.intensityMode = cnt.intensityMode;
        res.needCheckParams = cnt.needCheckCallbackParams;
        res.firstTime = cnt.firstTime;

        for (int j = 0; j < cnt.groupsCount; j++)
        {
            var group = new GroupDescription();
            // Called once per group with the count, not the index j; the library is expected to
            // hand out the next group on each call.
            NativeMethods.GetGroupDescription(ref handle, ref group, cnt.groupsCount);

            //внешний блоб
            var externblob = new Blob();

            var groupEx = new GroupDescriptionEx(group, time);

            // With the all-tracks file present, regular blobs are still read to advance the
            // library's reader but are discarded; full raw blobs go to both lists.
            if (NativeTracker.AllTracksFileExists)
            {
                for (int i = 0; i < group.blobCount; i++)
                    NativeMethods.GetBlob(ref handle, ref externblob, group.id, i);

                for (int i = 0; i < group.fullRawBlobsCount; i++)
                {
                    NativeMethods.GetRawBlob(ref handle, ref externblob, group.id, i);
                    var obj = new BlobEx(ref externblob);
                    groupEx.AddObject(obj);

                    // FULL RAW BLOB ALSO ADDED TO RAW BLOBS！
                    groupEx.AddRawObject(obj);
                }
            }
            else
            {
                for (int i = 0; i < group.blobCount; i++)
                {
                    NativeMethods.GetBlob(ref handle, ref externblob, group.id, i);
                    var obj = new BlobEx(ref externblob);
                    groupEx.AddObject(obj);
                }
                // Raw blobs are fetched only when requested or when the group flags a possible
                // explosion, which keeps per-frame work small.
                if (needAllTracksRt || groupEx.IsFlagRaised(TrackFlagsBitIndex.ExplosionPossible))
                {
                    for (int i = 0; i < group.fullRawBlobsCount; i++)
                    {
                        NativeMethods.GetRawBlob(ref handle, ref externblob, group.id, i);
                        var obj = new BlobEx(ref externblob);
                        groupEx.AddRawObject(obj);
                    }
                }
            }

            // Contour is stored flat as y, x pairs in that order, so its length is twice
            // contourLenght.
            groupEx.Contour.Clear();
            for (int i = 0; i < group.contourLenght; i++)
            {
                int y, x;
                // GetContourPoint outputs y first, then x.
                NativeMethods.GetContourPoint(ref handle, out y, out x);
                groupEx.Contour.Add(y);
                groupEx.Contour.Add(x);
            }

            res.AddGroup(groupEx);
        }
    }

    /// <summary>
    /// Задать параметры трекера.
    /// </summary>
    /// <param name="handle">Дескриптор канала</param>
    /// <param name="param">Настройки</param>
    public static void SetParams(ref IntPtr handle, LibChannelParamWrapper param)
    {
        LibChannelParam item = param.param;
        // flags is overwritten on a copy of param.param, so any flags value in the wrapper is
        // ignored.
        item.flags = 2; // Режим концентратора.

        ChannelErrors err = NativeMethods.SetChannelParams(ref handle, ref item);
        if (err != ChannelErrors.None)
        {
            Logger.Log("Функция SetParams возвратила код ошибки " + err);
            throw new Exception("Не удалось установить параметры канала");
        }
    }

    /// <summary>
    /// Выполняется обработка кадра.
    /// </summary>
    /// <param name="handle">Дескриптор канала</param>
    /// <param name="info">Информация о кадра</param>
    /// <param name="time">Время выдачи результата</param>
    /// <param name="res">Ссылка на результат</param>
    /// <param name="needAllTracksonClose">Нужны ли все слежения при закрытии</param>
    public static void ProcessImage(
        ref IntPtr handle,
        ref DetectionInfo info,
        long time,
        RecogResult res,
        bool needAllTracksonClose,
        bool needAllTracksRealTime)
    {
        // Detection info must be submitted before results are read; GetResult reads state produced
        // by this call.
        NativeMethods.SubmitDetectionInfo(ref handle, ref info);
        GetResult(ref handle, time, needAllTracksonClose, res, needAllTracksRealTime);
    }

    /// <summary>
    /// Вызывается при остановке канала, получает все накопленные слежения.
    /// </summary>
    /// <param name="handle">Дескриптор канала</param>
    /// <param name="time">Время выдачи результата</param>
    /// <param name="res">Ссылка на результат</param>
    public static void GetAllTracksOnClose(ref IntPtr handle, long time, RecogResult res)
    {
        // Both flags true: collects every track including raw blobs before the channel stops.
        GetResult(ref handle, time, true, res, true);
    }
}
