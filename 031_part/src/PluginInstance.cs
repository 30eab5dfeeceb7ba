/*
 * Builds the face SDK objects used for detection, enrollment, matching and template serialization,
 * all from one Configuration. FaceEngineFactory.Configure prepares that Configuration and has to
 * run before the Get methods, which pass it to each object they create. FaceEnrollmentSession runs
 * a background thread that pushes frames from DetectFaces through a stream processor and collects
 * results in a queue, and it also enrolls single JPEG images. FaceMatcher keeps templates under
 * person Guids behind a reader-writer lock, and FaceIndexCodec turns templates into bytes and
 * back.
 */
using Gardalor.Analysis;
using Cognitec.FRsdk;
using Cognitec.FRsdk.Enrollment;
using CommonTools.DataQueue;
using FaceRecognition;
using FaceRecognition.Common;
using FaceRecognition.Settings;
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Threading;
using System.Windows;

internal class FaceEngineFactory : IFaceRecognitionModule
{
    public bool IsReady { get; }

    public bool IsRecordCountLimited => true;

    public void Configure(string resourceFolder, FaceSettings faceSettings)
    {
        // $INSTALLDIR is set for this process before the SDK configuration is built.
        System.Environment.SetEnvironmentVariable("$INSTALLDIR", resourceFolder, EnvironmentVariableTarget.Process);
        string strfrsdkcfg = new StreamReader(new MemoryStream(File.ReadAllBytes(resourceFolder + "/etc/frsdk.cfg")), Encoding.UTF8).ReadToEnd();
        // The file is read as UTF-8 and every MAINDIR token becomes the resource folder before
        // parsing.
        strfrsdkcfg = strfrsdkcfg.Replace("MAINDIR", resourceFolder);
        Configuration cfg = new Configuration(new MemoryStream(Encoding.UTF8.GetBytes(strfrsdkcfg)));

        // Comparison gets one thread per logical processor.
        cfg.setValue("FRSDK.ComparisonAlgorithm.NumberOfThreads", Environment.ProcessorCount.ToString()); 

        // Eye-distance limits are half the face-size limits, e.g. MaxFaceSize 300 gives 150 and
        // MinFaceSize 75 gives 37.5.
        double valueOfMaxEyeDistance = faceSettings.ChannelSettings.MaxFaceSize / 2.0;
        double valueOfMinEyeDistance = faceSettings.ChannelSettings.MinFaceSize / 2.0;

        // en-US formatting keeps '.' as decimal separator in any current culture, so 37.5 is never
        // written as 37,5.
        System.Globalization.NumberFormatInfo nfi = new System.Globalization.CultureInfo("en-US", false).NumberFormat;
        cfg.setValue("FRSDK.StreamEnroller.EyeDistanceRange.MaxEyeDistance", valueOfMaxEyeDistance.ToString(nfi));
        cfg.setValue("FRSDK.StreamEnroller.EyeDistanceRange.MinEyeDistance", valueOfMinEyeDistance.ToString(nfi));
        cfg.setValue("FRSDK.SetEnroller.EyeDistanceRange.MaxEyeDistance", valueOfMaxEyeDistance.ToString(nfi));
        cfg.setValue("FRSDK.SetEnroller.EyeDistanceRange.MinEyeDistance", valueOfMinEyeDistance.ToString(nfi));
        cfg.setValue("FRSDK.Substitutions.INSTALLDIR", resourceFolder);
        cfg.setValue("FRSDK.StreamEnroller.NumOfAcquisitions", 1.ToString());

        _configuration = cfg;
    }

    public void SetLimits(int horSize, int vertSize)
    {
       
    }


    /// <summary>
    /// Each Get call builds a new object from the stored Configuration, which Dispose sets to null.
    /// </summary>
    public IFaceIndexStorage GetStorage()
    {
        return new FaceMatcher(_configuration);
    }
    public IIndexSerializer GetIndexSerializer() {
        return new FaceIndexCodec(_configuration);
    }
    public IFaceAnalyzer GetAnalyzer()
    {
        return new FaceEnrollmentSession(_configuration);
    }

    private Configuration _configuration;

    #region  IDisposable

    public void Dispose()
    {
        _configuration = null;
    }
    #endregion
}

internal class FaceEnrollmentSession : IFaceAnalyzer
{
    /// <summary>
    /// The background thread uses only _streamProcessor and CreateIndex uses only _singleProcessor,
    /// so the stream and single-image paths never share a processor.
    /// </summary>
    private Processor _streamProcessor;
    private Processor _singleProcessor;
    private FrameCaptureDevice _captureDeviceForStream;
    private bool _stopped;
    private FaceEnrollmentFeedback _queueForStream;

    private readonly Thread _threadStream;

    public bool IsReady { get; }

    public bool IsFaceCountLimited => true;

    public FaceEnrollmentSession(Configuration configuration) 
    {
        _streamProcessor = new Processor(configuration);
        _singleProcessor = new Processor(configuration);
        _captureDeviceForStream = new FrameCaptureDevice();

        // _queue is set by its field initializer, which runs before this constructor body despite
        // being declared lower down.
        _queueForStream = new FaceEnrollmentFeedback(_queue);
        // Each process call pulls images through the capture device and reports faces to
        // _queueForStream; any exception ends the loop, logged except a thread abort.
        _threadStream = new Thread(objSpy =>
        {
            try
            {
                while (!_stopped)
                {
                    _streamProcessor.process(_captureDeviceForStream, _queueForStream);
                }
            }
            catch (ThreadAbortException)
            {

            }
            catch (Cognitec.FRsdk.Exception Fe)
            {
                LogManager.LogException(Fe, String.Empty);
            }
            catch (System.Exception E) {
                LogManager.LogException(E, String.Empty);
            }
        });
        _threadStream.IsBackground = true;
        _threadStream.Start();
    }

    /// <summary>
    /// Queues the frame for the background thread, then takes one queued result, so at most one
    /// face is returned and it may belong to an earlier frame; its TrackedFace carries that frame's
    /// timestamp.
    /// </summary>
    public List<TrackedFace> DetectFaces(DateTime dateTime, byte[] ptrFrame, int width, int height, int stride)
    {
        CapturedFrame frame = new CapturedFrame(dateTime, ptrFrame, width, height);
        _captureDeviceForStream.frameQueue.Enqueue(frame);
        List<TrackedFace> result = new List<TrackedFace>();
        TrackedFace faceInfo =  _queue.Dequeue();
        if (faceInfo != null) {
            result.Add(faceInfo);
        }
        return result;
    }
    private readonly DataQueue<TrackedFace> _queue = new DataQueue<TrackedFace>(3, false, false);
    #region IDisposable
    public void Dispose()
    {
        try
        {
            // A second Dispose returns here at once.
            if (_stopped) return;
            _stopped = true;
            // Stop lets capture return so the running process call can finish; the join waits at
            // most one second.
            _captureDeviceForStream?.Stop();
            _threadStream.Join(1000);
            _streamProcessor = null;
        } catch (System.Exception E) {
            LogManager.LogException(E, String.Empty);
        }
    }
    #endregion
    public IFaceIndex CreateIndex(FacePattern pattern)
    {
        try
        {             
            // The pattern's compressed frame is decoded as JPEG and enrolled as a one-image
            // sample.
            Cognitec.FRsdk.Image im = Jpeg.load(new MemoryStream(pattern.CompressedFrame.Data));
            Sample sample = new Sample(im);
            FirCaptureFeedback feedbackForSingle = new FirCaptureFeedback();
            try
            {
                _singleProcessor.process(new []{ sample }, feedbackForSingle);
            }
            catch (System.Exception E) {
                LogManager.LogException(E, String.Empty);
            }
            // Null is returned when enrollment reported no success or any step threw; errors are
            // only logged.
            if (feedbackForSingle.Template != null) {
                return new FaceTemplateIndex(feedbackForSingle.Template);
            }
        }
        catch (Cognitec.FRsdk.Exception Fe)
        {
            LogManager.LogException(Fe, String.Empty);
        }
        catch (System.Exception E) {
            LogManager.LogException(E, String.Empty);
        }
        return null;
    }
    public VAPixelFormat GetPixelFormat()
    {
        // RGB24 matches CapturedFrame reporting its pixels as color.
        return VAPixelFormat.RGB24;
    }
}

internal class FaceMatcher : IFaceIndexStorage
{
    public readonly Population Population;
    private readonly FacialMatchingEngine _facialMatchingEngine;
    /// <summary>
    /// AddIndex and RemovePerson hold the lock exclusively; TryFindMatch searches under a shared
    /// read lock, so searches can overlap.
    /// </summary>
    private readonly ReaderWriterLockSlim _readerWriterLock = new ReaderWriterLockSlim();
    public FaceMatcher(Configuration cfg) {
        Population = new Population(cfg);
        _facialMatchingEngine = new FacialMatchingEngine(cfg);
    }
    
    public void AddIndex(IFaceIndex faceIndex, Guid guid)
    {
        _readerWriterLock.EnterWriteLock();
        try
        {
            // An index that isn't a FaceTemplateIndex throws InvalidCastException here.
            var fir = ((FaceTemplateIndex) faceIndex).Template;
            // The Guid is stored as its string name, which TryFindMatch parses back.
            Population.append(fir, guid.ToString());
        }
        finally
        {
            _readerWriterLock.ExitWriteLock();
        }
    }

    public void RemovePerson(Guid guid) {
        _readerWriterLock.EnterWriteLock();
        try
        {
            Population.remove(guid.ToString());
        }
        finally
        {
            _readerWriterLock.ExitWriteLock();
        }
    }

    public bool TryFindMatch(IFaceIndex probe, double threshold, out Guid guid)
    {
        var fir = ((FaceTemplateIndex)probe).Template;
        // The threshold goes to bestMatches as a float score; guid stays Guid.Empty when nothing
        // is found.
        var score = new Score {value = Convert.ToSingle(threshold)};
        guid = Guid.Empty;
        Match[] matches;
        _readerWriterLock.EnterReadLock();
        try
        {
            matches = _facialMatchingEngine.bestMatches(fir, Population, score, 1);
        }
        finally
        {
            _readerWriterLock.ExitReadLock();
        }
        if (matches == null || matches.Length == 0) return false;
        // Only the first match is used; its name is the Guid string AddIndex stored.
        guid = Guid.Parse(matches[0].name);
        return true;
    }
}

internal class FaceIndexCodec : IIndexSerializer
{
    private readonly FIRBuilder _firBuilder;

    public FaceIndexCodec(Configuration configuration) {
        _firBuilder = new FIRBuilder(configuration);
    }
    
    /// <summary>
    /// Decompress rebuilds these bytes with an FIRBuilder from the same configuration.
    /// </summary>
    public FaceCompressedIndex Compress(IFaceIndex faceIndex) {
        FaceTemplateIndex frsdkFaceIndex = (FaceTemplateIndex) faceIndex;
        var stream = new MemoryStream();
        frsdkFaceIndex.Template.serialize(stream);
        return new FaceCompressedIndex(stream.ToArray());
    }

    public IFaceIndex Decompress(FaceCompressedIndex compressedIndex) {
        MemoryStream stream = new MemoryStream(compressedIndex.Bytes);
        return new FaceTemplateIndex(_firBuilder.build(stream));
    }
}

public class FaceTemplateIndex : IDisposable, IFaceIndex
{
    public readonly FIR Template;

    public FaceTemplateIndex(FIR fIR)
    {
        Template = fIR;
    }

    /// <summary>
    /// Nothing is released; the template is left as it is.
    /// </summary>
    public void Dispose() {
    }
}
