/*
 * Raises a zone alert when the newest position of a track passes the size filter, the
 * stopped-object filter and the zone test. It marks the event as an alarm only when enough time
 * has passed since the track's previous alert.
 */
using System;
using System.Linq;

using Gardalor;
using Gardalor.Action_;
using Gardalor.Analysis.TrackerNS;

using Alrelin.ZalraRo;

internal class DefaultAlertProcessor : AlertProcessorBase
{
    private readonly bool _acceptNonStatic;
    private const int StaticFlagMask = 8; // маска для выделения объектов, параметры которых не изменялись кадра два подряд

    public DefaultAlertProcessor(AlertSettings settings, Guid channelGuid) 
      : base(settings, channelGuid)
    {
      if (settings.Points.Count < 3)
        throw new ArgumentException("settings.Points.Count < 3");

      _acceptNonStatic = settings.AlertType != AlertType.StoppedInAlertZone;
    }

    private bool IsStatic(BlobEx blob)
    {
      return (blob.Blob.flags & StaticFlagMask) == StaticFlagMask;
    }

    private bool ProcessStatic(BlobEx blob)
    {
      // For StoppedInAlertZone only blobs with flag bit 8 set pass; every other alert type accepts
      // moving and static blobs alike.
      return _acceptNonStatic || IsStatic(blob);
    }

    public override void Process(OneTrackBuilder builder)
    {
      if (builder.LastBlob == null)
        return;

      long prevAlertTime = GetPrevAlertTime(builder);

      Blob blob = new Blob { x = builder.LastBlob.Group.realX, y = builder.LastBlob.Group.realY, w = builder.LastBlob.Group.realW, h = builder.LastBlob.Group.realH, flags = builder.LastBlob.Group.flags, time = builder.LastBlob.Time };
      BlobEx blobEx = new BlobEx(ref blob);

      if (!ProcessSize(blobEx))
        return;

      if (!ProcessStatic(blobEx))
        return;

      if (!IsPointInZone(blobEx))
        return;

      // The event is generated every time the checks pass; needAlarm only sets its alarm flag. The
      // flag is true when the track has no previous alert (-1) or that alert is at least
      // MaxAlertAge old.
      bool needAlarm = prevAlertTime == -1 || ((blobEx.Blob.time - prevAlertTime) >= MaxAlertAge);
      GenerateEventInternal(blobEx, needAlarm);

      AddAlertInfo(builder, blobEx.Blob.time);
    }
  }
