/*
 * Finds the frame-part links that start a cross-camera track on one channel near a given time.
 * ResolveTrackingStartLinks first merges indexed-frame search results from within one frame period
 * with links built by re-running motion detection on the nearest archived frame. That detection is
 * guided by a static motion map made from nearby indexed regions and filtered by the channel's
 * perspective settings. If nothing is found, it either widens the indexed search in doubling rings
 * around the time or, when the motion map showed motion, steps one frame period further and tries
 * again. The start time is passed by reference and can move to the first found link's time.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;

using Gardalor;
using Gardalor.Analysis;
using Gardalor.Analysis.CrossCameraTracking;
using Gardalor.Analysis.ObjectIndexing;
using Gardalor.Archiving;
using Gardalor.Archiving.InteractiveSearch;
using Gardalor.Config;
using Gardalor.NewArchive;

public static partial class CrossCameraTrackingHelpers
{
  /// <summary>
  /// Returns null if every step finds nothing or an exception is thrown; the exception is logged
  /// and swallowed, so a caller cannot tell a failure from an empty search.
  /// </summary>
  internal static List<FramePartLink> ResolveTrackingStartLinks( ArchiveSearchService solution, CrossCameraTrackingStartParameters channelData )
  {
    List<FramePartLink> ret = null;
    Guid channId = channelData.ChannelId;
    DateTime m_timestamp = channelData.OriginalFrameUtcTime;
    CrossCameraTrackingStartSearchDirection m_search_direction = channelData.SearchDirection;
    bool m_isStartObject = channelData.IsStart;
    try
    {
      MotionMap tmp;
      // m_timestamp is passed by ref, so both fallbacks below search from the first indexed link's
      // time when one was found, not from the original frame time.
      ret = GetNearestSigframeLink( out tmp, solution, channId, ref m_timestamp, m_search_direction, m_isStartObject );
      if( ret == null || ret.Count == 0 )
      {
        // With no motion map, or one without motion, only indexed frames are left to find, so the
        // search widens ring by ring; otherwise motion was seen but produced no links, so the next
        // frame over is analysed instead.
        if( tmp == null || !tmp.MotionExists )
        {
          // Iterations 0 to 7 cover successive rings of frame periods, from 1 to 3 periods away
          // for i = 0 up to 255 to 511 periods away for i = 7; the loop stops at the first ring
          // that returns links.
          for( int i = 0; i < 8; i++ )
          {
            if( GetFrameWithConsistentlyIncreasingInterval( solution, channId, m_timestamp, i, m_search_direction, out ret ) )
            {
              break;
            }
          }
        }
        else
        {
          ret = GetLinkFrame( solution, channId, m_timestamp, m_search_direction, m_isStartObject );
        }
      }

    }
    catch( Exception e )
    {
      Logger.Exception( "Ошибка при повторном переиндексировании кадра" + e );
    }
    return ret;
  }

  /// <summary>
  /// Searches one channel's persistent archive for indexed frames in a window of the given length
  /// before, after or around datetime. It returns null when the search reports zero or throws, and
  /// an empty list when no human-index links remain. A single remaining link is returned unchanged;
  /// longer lists are passed to GetClosestFrame by reference with the requested time.
  /// </summary>
  internal static List<FramePartLink> FindNearestIndexedFrame( ArchiveSearchService solution, Guid channelId, DateTime datetime, CrossCameraTrackingStartSearchDirection searchDirection, TimeSpan distance )
  {
    try
    {
      DateTime begin = GetSearchBeginFromSearchDirection( datetime, searchDirection, distance );
      DateTime end = GetSearchEndFromSearchDirection( datetime, searchDirection, distance );
      InteractiveSearchParams interactiveSearchParams = CreateInteractiveSearchParams( new List<Guid>() { channelId }, begin, end, searchDirection );
      List<Guid> channelsList = new List<Guid>() { channelId };
      List<FramePartLink> sigframeLinksList;
      // The list is read only when the search returns a nonzero value, so an output list from a
      // zero result is never touched.
      if( solution.SearchIndexSigframes( channelsList, interactiveSearchParams, ArchiveTypes.Persistent, out sigframeLinksList ) == 0 )
        return null;

      RemoveAutomaticIndexingFrames( ref sigframeLinksList );

      if( sigframeLinksList.Count == 0 )
        return sigframeLinksList;

      if( sigframeLinksList.Count == 1 )
        return sigframeLinksList;

      GetClosestFrame( datetime, ref sigframeLinksList );

      return sigframeLinksList;
    }
    catch( Exception e )
    {
      Logger.Exception( e, "Ошибка при поиске, ближайшего к задаваемой ссылке, кадра с проиндексированными объектами." );
      return null;
    }

  }

  #region Helpers

  /// <summary>
  /// Window start per direction: FromExactTime and ToPrevFrame reach back by range, ToNextFrame
  /// starts at datetime, and an unknown value gives the empty window [datetime, datetime].
  /// </summary>
  private static DateTime GetSearchBeginFromSearchDirection( DateTime datetime, CrossCameraTrackingStartSearchDirection searchDirection, TimeSpan range )
  {
    switch( searchDirection )
    {
      case CrossCameraTrackingStartSearchDirection.FromExactTime:
        return datetime - range;
      case CrossCameraTrackingStartSearchDirection.ToPrevFrame:
        return datetime - range;
      case CrossCameraTrackingStartSearchDirection.ToNextFrame:
        return datetime;
      default:
        return datetime;
    }
  }

  /// <summary>
  /// Window end mirrors the start: FromExactTime and ToNextFrame reach forward by range,
  /// ToPrevFrame ends at datetime. For example, with range 40 ms, FromExactTime at 12:00:00.000
  /// gives 11:59:59.960 to 12:00:00.040.
  /// </summary>
  private static DateTime GetSearchEndFromSearchDirection( DateTime datetime, CrossCameraTrackingStartSearchDirection searchDirection, TimeSpan range )
  {
    switch( searchDirection )
    {
      case CrossCameraTrackingStartSearchDirection.FromExactTime:
        return datetime + range;
      case CrossCameraTrackingStartSearchDirection.ToPrevFrame:
        return datetime;
      case CrossCameraTrackingStartSearchDirection.ToNextFrame:
        return datetime + range;
      default:
        return datetime;
    }
  }

  /// <summary>
  /// Combines two sources: indexed frames within one frame period, and links found by motion
  /// analysis of the nearest archived frame. When both give links, the motion links go through
  /// FrameLinkMerger against the indexed ones; when only indexed links exist, those are returned,
  /// possibly as null.
  /// </summary>
  private static List<FramePartLink> GetNearestSigframeLink( out MotionMap motionMap, ArchiveSearchService solution, Guid channelId, ref DateTime datetime, CrossCameraTrackingStartSearchDirection searchDirection, bool dirIsStart )
  {
    List<FramePartLink> retFramePartLinks = FindNearestIndexedFrame( solution, channelId, datetime, searchDirection, SearchTiming.Framerate );

    if( retFramePartLinks != null && retFramePartLinks.Count > 0 )
    {
      // Moves the analysis time, and the caller's time through the ref parameter, onto the first
      // indexed link so the motion analysis runs on that frame.
      datetime = retFramePartLinks[0].timestmp;
    }

    List<FramePartLink> target_motions_framelink = GetClosestSigframeLink( out motionMap, solution, channelId, datetime, searchDirection, dirIsStart );

    if( target_motions_framelink.Count != 0 )
    {
      if( retFramePartLinks != null )
      {
        return FrameLinkMerger.RemoveNearestFrameFromList( retFramePartLinks, target_motions_framelink, 0.5 );
      }

      return target_motions_framelink;
    }

    return retFramePartLinks;
  }

  /// <summary>
  /// Always returns a list and never null. motionMap stays null if no archived frame was found or
  /// no indexed regions lay near it.
  /// </summary>
  private static List<FramePartLink> GetClosestSigframeLink( out MotionMap motionMap, ArchiveSearchService solution, Guid channelId, DateTime datetime, CrossCameraTrackingStartSearchDirection searchDirection, bool isStart )
  {
    List<FramePartLink> ret = new List<FramePartLink>();
    motionMap = null;
    //Получает кадр - найденный ранее ->
    DateTime origframe_utctime;
    ImageData imageData;
    bool has_image = GetOrigImageAndTime( channelId, datetime, searchDirection, out origframe_utctime, out imageData );
    if( has_image )
    {
      // Преобразуем статическую карту движения в список ссылок на кадр
      if( FindFrames( solution, channelId, isStart, origframe_utctime, imageData.Size, out motionMap ) && has_image )
      {
        // Builds links only when a static motion map could be made from nearby indexed regions.
        GetResult( motionMap, channelId, isStart, imageData, origframe_utctime, ret );
      }
      // This runs even when FindFrames failed; it returns at once when the list is empty or the
      // map is null.
      GetLinkWithPerspCheck( ref ret, channelId, motionMap );
    }
    return ret;
  }

  /// <summary>
  /// Runs the motion processor on the downscaled frame, guided by the static map, and appends one
  /// link per described motion object to ret. The calibration threshold is -0.5 for a start object
  /// and -0.6 otherwise.
  /// </summary>
  private static void GetResult( MotionMap motionMap, Guid channelId, bool isStart, ImageData currentImage, DateTime origFrameUtcTime, List<FramePartLink> ret )
  {
    MotionProcessor motionProcessor = ServiceLocator.GetCurrent().CreateMotionProcessor();
    CalibrationSnapshot calibration = new CalibrationSnapshot { ChannelId = Guid.Empty, Threshold = isStart ? -0.5 : -0.6 };
    motionProcessor.ApplyCalibration( calibration );
    ImageData processedImage;
    MotionMap detectedMap = motionProcessor.BuildMotionMap( currentImage, motionMap, out processedImage );
    // CreateMotions and link building run only when detection found at least one object; otherwise
    // ret is left as it was.
    if( detectedMap.motionObjects.Count > 0 )
    {
      ObjectFilterOptions settings = new ObjectFilterOptions { IncreasedDetection = false, BackgroundRelevance = false, DetectBySimpleMap = false };
      motionProcessor.CreateMotions( processedImage, detectedMap, null, settings );
      FillFramePartLinks( detectedMap, channelId, origFrameUtcTime, ret );
    }
  }

  /// <summary>
  /// Наполнение списка ссылок на кадры
  /// </summary>
  private static void FillFramePartLinks( MotionMap motionMap, Guid channelId, DateTime origFrameUtcTime, List<FramePartLink> ret )
  {
    // Each link uses the original frame time, the object's relative rectangle, a fresh Guid and
    // the object's best index encoded as Base64. Objects with no description, no best index or a
    // null encoded index are skipped. The explicit cast throws if a description is of another
    // type.
    int motion_count = motionMap.motionObjects.Count;
    for( int i = 0; i < motion_count; i++ )
    {
      Rect relativeRect = motionMap.motionObjects[i].GetRelativeResponse();
      MotionDescriptionBase carsDesc = (MotionDescriptionBase)motionMap.motionObjects[i].ObjectDescription;
      if( carsDesc != null )
      {
        Cluster carIndexResult = carsDesc.ChoiceBestIndex();
        if( carIndexResult != null )
        {
          FramePartLink frameLink = new FramePartLink( Guid.NewGuid(), channelId, origFrameUtcTime, null, relativeRect, carIndexResult.ToBase64() );
          if( frameLink.index != null )
            ret.Add( frameLink );
        }
      }
    }
  }
  /// <summary>
  /// Загрузка кадра, найденного в процессе поиска, и времени этого кадра из БД
  /// </summary>
  private static bool GetOrigImageAndTime( Guid channelId, DateTime datetime, CrossCameraTrackingStartSearchDirection searchDirection, out DateTime origFrameUtcTime, out ImageData imageData )
  {
    IArchiveEventsReader Archive = AppContext.GetArchiveReader();
    FrameSearchDirection frameSearchDirection = GetFrameSearchDirection( searchDirection );

    // Looks up the nearest archived frame in the archive direction that matches the search
    // direction; raw bytes, size, stride and timestamp come back through out parameters.
    bool found = Archive.FindVideoFrameNearest( channelId, datetime, out int orig_frame_width, out int orig_frame_height, out int orig_frame_stride, out int frameSize, out byte[] imageBytes, out DateTime? ts, frameSearchDirection );
    // The frame time is set even when no frame was found, falling back to the requested time when
    // the reader gives no timestamp.
    origFrameUtcTime = ts ?? datetime;
    if( !found )
    {
      imageData = null;
      return false;
    }
    ImageData orig_image = new ImageData() { Data = imageBytes, Size = new System.Drawing.Size( orig_frame_width, orig_frame_height ), Stride = orig_frame_stride };
    // Integer division by 8 sets the motion-map resolution, for example 1920x1080 becomes 240x135;
    // the returned imageData has this reduced size, which FindFrames then uses for the static map.
    System.Drawing.Size motionMapSize = new System.Drawing.Size( orig_frame_width / 8, orig_frame_height / 8 );
    imageData = ImageResizer.FastScale( orig_image, motionMapSize, IppScaleQuality.High );

    return true;
  }

  /// <summary>
  /// FromExactTime maps to Near, ToPrevFrame to Before and ToNextFrame to After; any other value
  /// also falls back to Near.
  /// </summary>
  private static FrameSearchDirection GetFrameSearchDirection( CrossCameraTrackingStartSearchDirection searchDirection )
  {
    switch( searchDirection )
    {
      case CrossCameraTrackingStartSearchDirection.FromExactTime:
        return FrameSearchDirection.Near;
      case CrossCameraTrackingStartSearchDirection.ToPrevFrame:
        return FrameSearchDirection.Before;
      case CrossCameraTrackingStartSearchDirection.ToNextFrame:
        return FrameSearchDirection.After;
    }

    return FrameSearchDirection.Near;
  }

  /// <summary>
  /// Поиск кадров для дополнительной проверки
  /// </summary>
  /// <param name="channelId">Guid камеры</param>
  /// <param name="dist">Отметка времени найденного кадра</param>
  /// <param name="frameSize">Размер кадра</param>
  /// <returns>Наличие карты движения с имеющимися облстями интереса</returns>
  private static bool FindFrames( ArchiveSearchService solution, Guid channelId, bool isStart, DateTime dist, System.Drawing.Size frameSize, out MotionMap motionMap )
  {
    motionMap = null;
    List<FramePartLink> innerFrameList;
    List<Guid> framelist = new List<Guid> { channelId };
    // The window is symmetric around the frame time whatever the caller's direction, and is always
    // sorted as a forward search.
    DateTime begin = dist - SearchTiming._framePrevNextDistance;
    DateTime end = dist + SearchTiming._framePrevNextDistance;
    InteractiveSearchParams interactiveSearchParams = CreateInteractiveSearchParams( framelist, begin, end, CrossCameraTrackingStartSearchDirection.ToNextFrame );
    // The returned count is ignored; the list is filtered as it comes back.
    solution.SearchIndexSigframes( framelist, interactiveSearchParams, ArchiveTypes.Persistent, out innerFrameList );
    RemoveNoHaasIndexingFrames( ref innerFrameList );
    RemoveIgnoreFrames( dist, ref innerFrameList );

    // With no remaining links the map stays null and the method returns false, which tells
    // GetClosestSigframeLink to skip motion detection.
    if( innerFrameList != null && innerFrameList.Count > 0 )
    {
      List<Rect> rectList = innerFrameList.Select( framePartLink => framePartLink.position ).ToList();
      double coeff = isStart ? 1 : 1.1;//домножем на 1.1 только в случае анализа кадра до или после исходного
      motionMap = IndexBuilder.GetStaticMotionMap( frameSize.Width, frameSize.Height, rectList, 1, coeff );
    }

    return motionMap != null;
  }

  /// <summary>
  /// Загрузка кадра, расположенного ближе, чем дистанция frame_distance, рядом с определенным на предыдущем этапе кадром
  /// </summary>
  /// <param name="channelId">Guid камеры</param>
  /// <param name="timestamp">Отметка времени ссылки на кадр, относительно которого идет поиск</param>
  /// <param name="iterationCount">Номер итерации</param>
  /// <param name="searchDirection">Направление поиска кадров</param>
  /// <param name="ret">Найденный кадр</param>
  /// <returns>Наличие кадра</returns>
  private static bool GetFrameWithConsistentlyIncreasingInterval( ArchiveSearchService solution, Guid channelId, DateTime timestamp, int iterationCount, CrossCameraTrackingStartSearchDirection searchDirection, out List<FramePartLink> ret )
  {
    // The ring is built from begin and end, which lie (2^(n+1)-1) frame periods before and after
    // timestamp, and a search length of 2^(n+1) periods. For iteration 2 that is 1+2+4 = 7 and 8
    // periods, so the backward search covers 15 to 7 periods before and the forward search 7 to 15
    // after. Rings for successive iterations touch without gaps.
    ret = null;

    // framesNum ends as 2^(iterationCount+1)-1.
    double framesNum = 0;
    for( int i = 0; i <= iterationCount; i++ )
    {
      framesNum = framesNum + Math.Pow( 2, i );
    }
    TimeSpan frameDistance = TimeSpan.FromSeconds( SearchTiming.Framerate.TotalSeconds * framesNum );
    DateTime begin = timestamp.Subtract( frameDistance );
    DateTime end = timestamp.Add( frameDistance );

    double coeff = Math.Pow( 2, iterationCount + 1 );
    TimeSpan frame_distance = TimeSpan.FromSeconds( SearchTiming.Framerate.TotalSeconds * coeff );

    switch( searchDirection )
    {
      case CrossCameraTrackingStartSearchDirection.FromExactTime:
        return GetClosestFrameFromExactTime( solution, channelId, timestamp, ref ret, begin, frame_distance, end );
      case CrossCameraTrackingStartSearchDirection.ToPrevFrame:
        // ToPrevFrame uses the helper that searches backward from begin, and ToNextFrame the one
        // that searches forward from end, so each direction scans only its own side of the ring.
        return GetClosestFrameFromNextFrame( solution, channelId, ref ret, begin, frame_distance );
      case CrossCameraTrackingStartSearchDirection.ToNextFrame:
        return GetClosestFrameFromPrevFrame( solution, channelId, ref ret, end, frame_distance );
    }

    // Unknown directions report no frame and leave ret null.
    return false;
  }

  /// <summary>
  /// Searches both sides of the ring. If only one side has links, that list is returned as is; if
  /// both do, the forward links are appended to the backward list, which is changed in place, and
  /// the combined list is passed to GetClosestFrame relative to the original timestamp.
  /// </summary>
  private static bool GetClosestFrameFromExactTime( ArchiveSearchService solution, Guid channelId, DateTime timestamp, ref List<FramePartLink> ret, DateTime begin, TimeSpan frame_distance, DateTime end )
  {
    List<FramePartLink> prevFramePartLinks = FindNearestIndexedFrame( solution, channelId, begin, CrossCameraTrackingStartSearchDirection.ToPrevFrame, frame_distance );
    List<FramePartLink> nextFramePartLinks = FindNearestIndexedFrame( solution, channelId, end, CrossCameraTrackingStartSearchDirection.ToNextFrame, frame_distance );

    if( prevFramePartLinks == null || prevFramePartLinks.Count == 0 )
    {
      if( nextFramePartLinks == null || nextFramePartLinks.Count == 0 )
      {
        return false;
      }
      ret = nextFramePartLinks;

    }
    else
    {
      if( nextFramePartLinks == null || nextFramePartLinks.Count == 0 )
      {
        ret = prevFramePartLinks;
        return true;
      }

      prevFramePartLinks.AddRange( nextFramePartLinks );
      ret = prevFramePartLinks;

      GetClosestFrame( timestamp, ref ret );
    }

    return true;
  }

  private static bool GetClosestFrameFromNextFrame( ArchiveSearchService solution, Guid channelId, ref List<FramePartLink> ret, DateTime begin, TimeSpan frame_distance )
  {
    List<FramePartLink> innerFramePartLinks = FindNearestIndexedFrame( solution, channelId, begin, CrossCameraTrackingStartSearchDirection.ToPrevFrame, frame_distance );
    if( innerFramePartLinks == null || innerFramePartLinks.Count == 0 )
    {
      return false;
    }

    ret = innerFramePartLinks;

    return true;
  }

  private static bool GetClosestFrameFromPrevFrame( ArchiveSearchService solution, Guid channelId, ref List<FramePartLink> ret, DateTime end, TimeSpan frame_distance )
  {
    List<FramePartLink> nextFramePartLinks = FindNearestIndexedFrame( solution, channelId, end, CrossCameraTrackingStartSearchDirection.ToNextFrame, frame_distance );
    if( nextFramePartLinks == null || nextFramePartLinks.Count == 0 )
    {
      return false;
    }

    ret = nextFramePartLinks;

    return true;
  }

  /// <summary>
  /// Поиск наиболее подходящего кадра
  /// </summary>
  /// <param name="channelId">Guid камеры</param>
  /// <param name="datetime">Отметка времени найденного ранее кадра</param>
  /// <param name="searchDirection">Направление поиска кадров (от исходного кадра, до, после или в обе стороны)</param>
  /// <returns>Найденный до этого кадр</returns>
  private static List<FramePartLink> GetLinkFrame( ArchiveSearchService solution, Guid channelId, DateTime datetime, CrossCameraTrackingStartSearchDirection searchDirection, bool isStart )
  {
    switch( searchDirection )
    {
      case CrossCameraTrackingStartSearchDirection.FromExactTime:
        return GetClosestFrameFromExactTime( solution, channelId, datetime, isStart );
      case CrossCameraTrackingStartSearchDirection.ToPrevFrame:
        return GetClosestFrameFromNextFrame( solution, channelId, datetime, isStart );
      case CrossCameraTrackingStartSearchDirection.ToNextFrame:
        return GetClosestFrameFromPrevFrame( solution, channelId, datetime, isStart );
    }

    return null;
  }

  /// <summary>
  /// Searches one frame period after and one before datetime with fixed directions. If only one
  /// side gives links, that list is returned; if both do, the forward links are appended to the
  /// backward list and GetClosestFrame picks against datetime. The motion maps are not used.
  /// </summary>
  private static List<FramePartLink> GetClosestFrameFromExactTime( ArchiveSearchService solution, Guid channelId, DateTime datetime, bool isStart )
  {
    DateTime origFrameUtcTime_Next = datetime.Add( SearchTiming.Framerate );
    MotionMap notUsedInNext;
    List<FramePartLink> next = GetNearestSigframeLink( out notUsedInNext, solution, channelId, ref origFrameUtcTime_Next, CrossCameraTrackingStartSearchDirection.ToNextFrame, isStart );

    DateTime origFrameUtcTime_Prev = datetime.Subtract( SearchTiming.Framerate );
    MotionMap notUsedInPrev;
    List<FramePartLink> prev = GetNearestSigframeLink( out notUsedInPrev, solution, channelId, ref origFrameUtcTime_Prev, CrossCameraTrackingStartSearchDirection.ToPrevFrame, isStart );

    if( prev == null || prev.Count == 0 )
    {
      if( next == null || next.Count == 0 )
      {
        return null;
      }
      return next;
    }
    else
    {
      if( next == null || next.Count == 0 )
      {
        return prev;
      }
      prev.AddRange( next );

      List<FramePartLink> ret = prev;
      GetClosestFrame( datetime, ref ret );

      return ret;
    }
  }

  /// <summary>
  /// Steps one frame period back and searches backward; the moved time from the ref parameter is
  /// discarded.
  /// </summary>
  private static List<FramePartLink> GetClosestFrameFromNextFrame( ArchiveSearchService solution, Guid channelId, DateTime datetime, bool isStart )
  {
    DateTime dist = datetime.Subtract( SearchTiming.Framerate );
    MotionMap notUsedInPrev;
    return GetNearestSigframeLink( out notUsedInPrev, solution, channelId, ref dist, CrossCameraTrackingStartSearchDirection.ToPrevFrame, isStart );
  }

  /// <summary>
  /// Steps one frame period forward and searches forward; the moved time is discarded.
  /// </summary>
  private static List<FramePartLink> GetClosestFrameFromPrevFrame( ArchiveSearchService solution, Guid channelId, DateTime datetime, bool isStart )
  {
    DateTime dist = datetime.Add( SearchTiming.Framerate );
    MotionMap notUsedInNext;
    return GetNearestSigframeLink( out notUsedInNext, solution, channelId, ref dist, CrossCameraTrackingStartSearchDirection.ToNextFrame, isStart );
  }


  /// <summary>
  /// Отбор индексов, соответствующих людям
  /// </summary>
  /// <param name="innerFrameList">Найденные автоматически проиндексированные кадры</param>
  private static void RemoveAutomaticIndexingFrames( ref List<FramePartLink> innerFrameList )
  {
    // Keeps only links whose Base64 index decodes to a CandidateHolder holding a HumanIndex and
    // replaces the caller's list with the filtered copy; the cast throws if decoding gives another
    // type.
    List<FramePartLink> tempList = new List<FramePartLink>();
    foreach( FramePartLink item in innerFrameList )
    {
      if( ( (CandidateHolder)ServiceLocator.GetCurrent().IndexFromBase64( item.index ) ).Index is HumanIndex )
      {
        tempList.Add( item );
      }
    }
    innerFrameList = tempList;
  }

  private static void RemoveNoHaasIndexingFrames( ref List<FramePartLink> innerFrameList )
  {
    // Keeps only links whose decoded CandidateHolder has a null Index and replaces the caller's
    // list with the result.
    List<FramePartLink> tempList = new List<FramePartLink>();
    foreach( FramePartLink item in innerFrameList )
    {
      if( ( (CandidateHolder)ServiceLocator.GetCurrent().IndexFromBase64( item.index ) ).Index == null )
      {
        tempList.Add( item );
      }
    }
    innerFrameList = tempList;
  }

  #region Movers in Move


  /// <summary>
  /// Исключение кадров, не прошедших проверку перспективы
  /// </summary>
  /// <param name="innerFramePartLinks">Кадры, которые нужно проверить</param>
  private static void GetLinkWithPerspCheck( ref List<FramePartLink> innerFramePartLinks, Guid channelId, MotionMap motionMap )
  {
    // Returns with the list unchanged when there are no links, no motion map, or perspective is
    // off for the channel.
    if( innerFramePartLinks == null || innerFramePartLinks.Count == 0 || motionMap == null )
      return;

    SecChannel currcamera = AppContext.Config.ChannelsConfig.GetChannel( channelId );
    if( !currcamera.PerspectiveEnable )
      return;

    List<FramePartLink> innerList_perspective = new List<FramePartLink>();
    ImageMask perspectiveMask = new ImageMask( currcamera.PerspectiveSettings );
    foreach( FramePartLink framePartLink in innerFramePartLinks )
    {
      // Relative top and height are scaled to motion-map rows with Math.Round, which rounds halves
      // to even; for example Top 0.25 and Height 0.5 on a 135-row map give rows 34 and 68.
      int top = (int)Math.Round( framePartLink.PositionF.Top * motionMap.Height );
      int height = (int)Math.Round( framePartLink.PositionF.Height * motionMap.Height );
      // Links that fail IsScaleMatch against the channel's perspective mask, using the fixed
      // factors 0.9 and 1.8, are dropped.
      if( MotionClassifier.IsScaleMatch( top, height, 0.9, motionMap.Height, perspectiveMask, 1.8 ) )
        innerList_perspective.Add( framePartLink );
    }

    innerFramePartLinks = innerList_perspective;

  }


  /// <summary>
  /// Returns true only when the holder's body indexes contain at least one with osnIndexType 3 and
  /// at least one with osnIndexType 2; an empty collection gives false.
  /// </summary>
  private static bool CheckExistSmallObject( CandidateHolder holder )
  {
    bool bSmall = false, bBig = false;
    foreach( ClusterSummary bodyIndex in holder.Index.bodyIndexes )
    {
      if( bodyIndex.osnIndexType == 3 )
        bBig = true;
      if( bodyIndex.osnIndexType == 2 )
        bSmall = true;
    }

    return bSmall && bBig;
  }

  #endregion

  #region IndexSearch
  /// <summary>
  /// Builds a one-frame search over the whole frame (relative zone 0,0 to 1,1) between begin and
  /// end. The ascending-sort flag is false only for ToPrevFrame. Each channel gets its own channel
  /// parameters with the same time range.
  /// </summary>
  private static InteractiveSearchParams CreateInteractiveSearchParams( List<Guid> channelsList, DateTime begin, DateTime end, CrossCameraTrackingStartSearchDirection searchDirection )
  {
    Rect zone = new Rect( 0, 0, 1, 1 );
    bool sortAscending = searchDirection != CrossCameraTrackingStartSearchDirection.ToPrevFrame;
    InteractiveSearchParams searchParams = new InteractiveSearchParams( FramePartType.OneFrame, begin, end, zone, 0, 1, 0, 1, 100, null, null, sortAscending, true, null, null );

    searchParams.ChannelParams = new List<InteractiveSearchChannelParams>();

    foreach( Guid id in channelsList )
    {
      InteractiveSearchChannelParams channelParams = new InteractiveSearchChannelParams { Channel = id, FromTime = begin, ToTime = end };
      searchParams.ChannelParams.Add( channelParams );
    }
    return searchParams;
  }
  #endregion
  #endregion
}
