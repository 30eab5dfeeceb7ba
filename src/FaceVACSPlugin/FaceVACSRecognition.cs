/*
 * Adds face recognition to the video analysis host: frames go in, and recognition events for known
 * and unknown faces come out. ProcessFrame queues each frame on a DeviceEmulator, and a background
 * thread from Initialize feeds that queue to the enrollment processor. Each face index (FIR)
 * reaches ProcessdFIR, which matches it against the shared population and raises events.
 * ProcessCommand serves database commands and keeps three things in step: the database,
 * DBServerCache and the population. Static flags and a counter shared by all instances decide when
 * the database is loaded, and lockObj serialises config loading, database setup and command
 * handling.
 */
using System;
using Exception = System.Exception;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Windows;
using Gardalor;
using Gardalor.Analysis;
using Gardalor.Archiving;
using Gardalor.GUI;
using FaceVACSPlugin.GUI;
using Microsoft.Win32;
using System.IO;
using Cognitec.FRsdk;
using System.Collections.Generic;
using System.Threading;
using FaceVACSPlugin.Util;
using FaceVACSPlugin.Database;
using Gardalor.RealTimeFrameProviding;
using FaceVACSPlugin.Log;
using Cognitec.FRsdk.Eyes;
using Cognitec.FRsdk.Enrollment;

namespace FaceVACSPlugin
{
    [Guid("98a04eca-18fe-4114-9a4f-186ea8e3a0ce")]
    [PluginHasSettings]
    [PluginGUILocalizedName("FaceRecognitionPlugin.ModuleName")]
    public class FaceVACSRecognition : VideoAnalyst
    {
        /// <summary>
        /// Every instance is registered in PluginDefinition.Instances and counted in instanceCount.
        /// Dispose reverses both, and the count reaching zero is what resets the static database
        /// flags.
        /// </summary>
        public FaceVACSRecognition()
        {
            PluginDefinition.Instances.Add(this);
            Interlocked.Increment(ref instanceCount);
        }

        /// <summary>
        /// Static lock shared by all instances. It guards config file loading, InitializeDatabase
        /// and the whole of ProcessCommand, so commands from different instances never touch the
        /// database or the caches at the same time.
        /// </summary>
        static object lockObj = new object();

        static bool tryDataBaseInitialize = true;
        static bool dataBaseInitialized = false;
        /// <summary>
        /// Changed only through Interlocked, because instances can be created and disposed on
        /// different threads, including the finalizer thread.
        /// </summary>
        static int instanceCount;

        /// <summary>
        /// Frame source for the enrollment processor: ProcessFrame enqueues frames here and
        /// WorkFunc passes the device to enrollmentProcessor.process.
        /// </summary>
        private FaceVACSPlugin.Util.DeviceEmulator streamDevice;

        private Cognitec.FRsdk.Configuration systemConfig;
        private Cognitec.FRsdk.Enrollment.Processor enrollmentProcessor;
        private Cognitec.FRsdk.FacialMatchingEngine matchingEngine;
        private Cognitec.FRsdk.FIRBuilder firBuilder;
        
        /// <summary>
        /// Match threshold derived from the FAR computed in Initialize. ProcessdFIR reads it with
        /// .Value, so it must be set before any match is attempted.
        /// </summary>
        private Cognitec.FRsdk.Score? score;

        private bool isInitialized = false;

        /// <summary>
        /// Minimum gap in milliseconds between two events for the same recognised person, and also
        /// the age after which ProcessFrame purges an entry from lastTimeFaceIdentMap.
        /// </summary>
        private const int indentFaceFreqencyMs = 3000;

        /// <summary>
        /// Maps a person's Guid to the Environment.TickCount of their last reported match. The
        /// dictionary is its own lock object, because ProcessdFIR runs on the worker thread while
        /// ProcessFrame runs on the host's thread.
        /// </summary>
        private Dictionary<Guid, int> lastTimeFaceIdentMap = new Dictionary<Guid, int>();

        private Cognitec.FRsdk.Enrollment.Feedback recognitionCallback;

        private List<Guid> firNames;
        /// <summary>
        /// Searched by ProcessdFIR and changed by ProcessCommand. Entry names are person Guids in
        /// string form, and the match code parses them back with Guid.Parse.
        /// </summary>
        private Population firPopulation;

        /// <summary>
        /// Runs for every instance, always under lockObj, so each instance fills its own
        /// population. On any failed step it returns early and leaves tryDataBaseInitialize set, so a
        /// later Initialize tries again. ProcessCommand refuses every command until
        /// dataBaseInitialized is true.
        /// </summary>
        private void InitializeDatabase(string databaseFileName)
        {
            // The steps run in a fixed order: ensure the database file exists, connect, ensure the
            // persons, groups and person-group map tables exist, then load. Any failure logs the
            // error and returns before the flags at the end are set.
            using (var fdbQuery = new FDBQuery())
            {
                if (!fdbQuery.IsDatabaseExists(databaseFileName))
                {
                    if (!fdbQuery.CreateDatabase(databaseFileName))
                    {
                        AlrLogMgr.LogError("Не удалось создать БД лиц.");
                        return;
                    }
                }

                if (!fdbQuery.Connect(databaseFileName))
                {
                    AlrLogMgr.LogError("Не удалось подключиться к БД лиц.");
                    return;
                }

                if (!fdbQuery.PersonsTableExists())
                {
                    if (!fdbQuery.CreatePersonsTable())
                    {
                        AlrLogMgr.LogError("Не удалось создать таблицу людей.");
                        return;
                    }
                }

                if (!fdbQuery.GroupsTableExists())
                {
                    if (!fdbQuery.CreateGroupsTable())
                    {
                        AlrLogMgr.LogError("Не удалось создать таблицу групп.");
                        return;
                    }
                }

                if (!fdbQuery.MapTableExists())
                {
                    if (!fdbQuery.CreateMapTable())
                    {
                        AlrLogMgr.LogError("Не удалось создать таблицу пересечения PxG.");
                        return;
                    }
                }

                List<DBGroup> dbGroups;
                fdbQuery.GetGroups(out dbGroups);

                List<DBPerson> dbPersons;
                bool noPersonIndex;
                // Uses the same query as the ReloadPersonsCacheCmd branch of ProcessCommand, so
                // startup and reload build the population from the same set of persons.
                fdbQuery.GetPersons(null, 0, 0, out dbPersons, out noPersonIndex, true, false, true);

                // Each stored index is rebuilt from its serialized bytes into a FIR, kept on the
                // cached person and added to the population under the person's Guid string.
                foreach (var dbPerson in dbPersons)
                {
                    // Индекс
                    var personIndex = firBuilder.build(new MemoryStream(dbPerson.IndexBytes));
                    dbPerson.Index = personIndex;

                    // Формируем population
                    firPopulation.append(personIndex, dbPerson.Id.ToString());

                    // The serialized bytes are dropped once the FIR is built, so the cache keeps
                    // only the built index and not a second copy of the same data.
                    dbPerson.IndexBytes = null;
                }

                DBServerCache.UpdateGroupsCache(dbGroups);
                DBServerCache.UpdatePersonsCache(dbPersons);             
            }

            // These flags are set only when every step above succeeded. Disposing the last instance
            // resets them so the next instance loads the database again.
            dataBaseInitialized = true;
            tryDataBaseInitialize = false;
        }

        /// <summary>
        /// Builds the recognition engine for one channel, loads the face database and starts the
        /// worker thread. If any step throws, the exception is only logged and isInitialized stays
        /// false, so ProcessFrame ignores every frame for this instance.
        /// </summary>
        public override void Initialize(Guid id, IPluginAnalystToolSet toolSet, PluginEnvironment pluginEnv)
        {
            try
            {
                var settings = new Settings();

                var pluginSettings = pluginEnv.pluginSettings;
                if (pluginSettings.channelSpecificSettings != null)
                {
                    settings.ChannelSettings = pluginSettings.channelSpecificSettings as ChannelSettings;
                }

                if (pluginSettings.generalSettings != null)
                {
                    settings.GeneralSettings = pluginSettings.generalSettings as GeneralSettings;
                }

                // Opens HKLM in the view that matches the process bitness. A 32-bit process on a
                // 64-bit system then reads the 32-bit view and a 64-bit process reads the 64-bit
                // view.
                var registryBase64 = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine,
                    Environment.Is64BitProcess ? RegistryView.Registry64 : RegistryView.Registry32);

                // Default install directory under Program Files. It is replaced by the registry
                // value "Path" when the key exists.
                string installDir = Path.Combine(
                        Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles), 
                        "MacroscopFace" + "\\");
                var registry = registryBase64.OpenSubKey(@"SOFTWARE\Macroscop\MacroscopFace\", false);
                if (registry != null)
                {
                    installDir = (string) registry.GetValue("Path", installDir);
                    AlrLogMgr.LogError("SDK Path: " + installDir);
                }
                // Publishes the install directory as a process-level environment variable before
                // the SDK configuration is created.
                Environment.SetEnvironmentVariable("$INSTALLDIR", installDir, EnvironmentVariableTarget.Process);

                lock (lockObj)
                {
                    // Reads the SDK config file under lockObj so that instances initialising at
                    // the same time do not read it concurrently.
                    string rawConfig = new StreamReader(new MemoryStream(File.ReadAllBytes(installDir + "/etc/frsdk.cfg")),
                        System.Text.Encoding.UTF8).ReadToEnd();
                    // Replaces a fixed path written in the config text with the real install
                    // directory before the text is parsed into a Configuration.
                    rawConfig = rawConfig.Replace("O:\\FVSDK_8_5_0", installDir);
                    systemConfig = new Cognitec.FRsdk.Configuration(new MemoryStream(System.Text.Encoding.UTF8.GetBytes(rawConfig)));
                }

                // Sets the comparison thread count to the number of logical processors, for
                // example "8" on an eight-core machine.
                systemConfig.setValue("FRSDK.ComparisonAlgorithm.NumberOfThreads", System.Environment.ProcessorCount.ToString());

                var nfi = new System.Globalization.CultureInfo("en-US", false).NumberFormat;
                // Face size settings are halved and formatted with en-US number rules, so a
                // decimal point is always used. For example, MaxFaceSize 200 gives "100" and
                // MinFaceSize 61 gives "30.5", never "30,5".
                var maxEyeDistanceStr = (settings.ChannelSettings.MaxFaceSize/2.0).ToString(nfi);
                var minEyeDistanceStr = (settings.ChannelSettings.MinFaceSize/2.0).ToString(nfi);
                systemConfig.setValue("FRSDK.StreamEnroller.EyeDistanceRange.MaxEyeDistance", maxEyeDistanceStr);
                systemConfig.setValue("FRSDK.StreamEnroller.EyeDistanceRange.MinEyeDistance", minEyeDistanceStr);
                // The set enroller gets a fixed maximum of 1.0, formatted as "1", and shares the
                // stream enroller's minimum.
                systemConfig.setValue("FRSDK.SetEnroller.EyeDistanceRange.MaxEyeDistance", 1.0.ToString(nfi));
                systemConfig.setValue("FRSDK.SetEnroller.EyeDistanceRange.MinEyeDistance", minEyeDistanceStr);

                systemConfig.setValue("FRSDK.Substitutions.INSTALLDIR", installDir);
                systemConfig.setValue("FRSDK.StreamEnroller.NumOfAcquisitions", 1.ToString());

                float farValue;
                // Maps the channel threshold to a false acceptance rate on two linear pieces, and
                // a higher threshold gives a smaller FAR. Threshold 0.3 gives 0.0070003, 0.5 falls
                // in the lower piece and gives 0.0050005, 0.8 gives 0.000000208, and 1.0 gives
                // 0.00000001.
                if (settings.ChannelSettings.Threshold > 0.5)
                    farValue = (float)(settings.ChannelSettings.Threshold * -0.00000099 + 0.000001);
                else
                    farValue = (float)(settings.ChannelSettings.Threshold * -0.009999 + 0.01);

                // Turns the FAR into the score threshold that ProcessdFIR passes to bestMatches.
                var scoreMappings = new Cognitec.FRsdk.ScoreMappings(systemConfig);
                score = scoreMappings.requestFAR(farValue);


                // A new population and FIR builder for this instance, created before
                // InitializeDatabase because that method appends to firPopulation and uses
                // firBuilder.
                firPopulation = new Population(systemConfig);
                firBuilder = new FIRBuilder(systemConfig);

                // A dedicated server takes its address, port and credentials from the general
                // settings and is marked neither local nor embedded. Otherwise a fresh default
                // FirebirdConfig replaces whatever config was set before. FDBQuery.Config is
                // static, so the last instance to initialise decides it for all instances.
                if (settings.GeneralSettings.IsDedicated)
                {
                    FDBQuery.Config.Ip = settings.GeneralSettings.IPAddress;
                    FDBQuery.Config.Port = settings.GeneralSettings.Port;
                    FDBQuery.Config.User = settings.GeneralSettings.User;
                    FDBQuery.Config.Password = settings.GeneralSettings.Password;
                    FDBQuery.Config.IsLocalDatabaseStorage = false;
                    FDBQuery.Config.IsEmbedded = false;
                }
                else
                {
                    FDBQuery.Config = new FirebirdConfig();
                }

                // Held for the whole load so that no other instance is initialising the database
                // or running ProcessCommand at the same time.
                lock (lockObj)
                {
                    InitializeDatabase(installDir + "/database/FRDatabase.fdb");
                }

                // These objects must exist before the worker thread starts, because WorkFunc
                // immediately passes enrollmentProcessor, streamDevice and recognitionCallback to
                // process.
                enrollmentProcessor = new Cognitec.FRsdk.Enrollment.Processor(systemConfig);
                matchingEngine = new FacialMatchingEngine(systemConfig);
                recognitionCallback = new EnrollmentCallback(this);

                firNames = new List<Guid>();


                streamDevice = new DeviceEmulator();

                // A background thread, so it does not keep the process alive. It loops until
                // Dispose sets isDisposed.
                workThread = new Thread(WorkFunc);
                workThread.IsBackground = true;
                workThread.Start();

                // Set last, so ProcessFrame only queues frames once every step above has
                // succeeded.
                isInitialized = true;
            }
            catch (Cognitec.FRsdk.Exception exception)
            {
                AlrLogMgr.LogException(exception, String.Empty);
            }
            catch (Exception exception)
            {
                AlrLogMgr.LogException(exception, String.Empty);
            }
        }

        /// <summary>
        /// Matches one face index against the population. A known person raises a
        /// FaceDetectedNotifyEvent at most once every 3000 ms per person. An unknown face raises a
        /// FaceRecognizedEvent with the serialized index followed by a FaceDetectedNotifyEvent. Any
        /// exception is logged and no event is raised.
        /// </summary>
        public void ProcessdFIR(DateTime frameDT, FIR src, Rect faceRect, EyesInfo eyesInfo)
        {
            try
            {
                Cognitec.FRsdk.Match[] matches;
                // The population reference is copied into a local before locking.
                // ReloadPersonsCacheCmd can swap in a new Population, and the match must run on
                // the same object that was locked.
                var population = firPopulation;
                lock (population)
                {
                    // Asks for at most one match at or above the threshold score.
                    matches = matchingEngine.bestMatches(src, population, score.Value, 1);
                }

                if(matches != null && matches.Length > 0)
                {
                    // Population entries are named with person Guid strings, so the best match's
                    // name parses back to the person's id.
                    var personId = Guid.Parse(matches[0].name);

                    // A match whose person is no longer in DBServerCache produces no event at all.
                    var person = DBServerCache.GetPerson(personId);
                    if (person != null)
                    {
                        // Per-person throttle. The first match for a person records the current
                        // tick and passes. A later match passes only if Common.IsTimeOver reports
                        // that the recorded tick is older than 3000 ms, and it then refreshes the
                        // tick. Otherwise the method returns without raising an event.
                        lock (lastTimeFaceIdentMap)
                        {
                            if (!lastTimeFaceIdentMap.ContainsKey(personId))
                            {
                                lastTimeFaceIdentMap.Add(personId, System.Environment.TickCount);
                            }
                            else
                            {
                                if (Common.IsTimeOver(lastTimeFaceIdentMap[personId], indentFaceFreqencyMs))
                                    lastTimeFaceIdentMap[personId] = System.Environment.TickCount;
                                else
                                    return;
                            }
                        }

                        var dbGroups = DBServerCache.GetGroups(person.GroupsIds);

                        var isAlarm = false;
                        string groupNames = string.Empty;
                        // Joins the group names with ", ", so groups "Staff" and "VIP" become
                        // "Staff, VIP". The alarm flag is raised if any of the groups is an alarm
                        // group.
                        int n = 0;
                        foreach (var dbGroup in dbGroups)
                        {
                            if(n++ != 0)
                                groupNames += ", ";

                            groupNames += dbGroup.Name;
                            if (dbGroup.IsAlarm)
                                isAlarm = true;
                        }

                        var notifyEvent = new FaceDetectedNotifyEvent(frameDT, person.Id, true, person.UserId,
                            person.LastName, person.FirstName, person.Patronymic, groupNames, faceRect, eyesInfo);

                        GenerateEvent(notifyEvent, isAlarm);
                    }
                }
                else
                {
                    // Each unknown sighting gets a new Guid, so two sightings of the same unknown
                    // face are not linked by id.
                    var unknownPersonId = Guid.NewGuid();

                    // The buffer is pre-sized to the FIR's reported size before serializing, and
                    // ToArray copies exactly the bytes written.
                    var stream = new MemoryStream((int)src.size());
                    src.serialize(stream);

                    var recognizedEvent = new FaceRecognizedEvent(frameDT, unknownPersonId, stream.ToArray());
                    GenerateEvent(recognizedEvent, false);

                    // The known flag is false, the user id is 0 and the name and group fields are
                    // null. Only the time, the face rectangle and the eye data come from the
                    // detection.
                    var notifyEvent = new FaceDetectedNotifyEvent(frameDT, unknownPersonId, false, 0, null, null, null,
                        null, faceRect, eyesInfo);
                    GenerateEvent(notifyEvent, false);
                }
            }
            catch (Cognitec.FRsdk.Exception exception)
            {
                AlrLogMgr.LogException(exception, String.Empty);
            }
            catch (Exception exception)
            {
                AlrLogMgr.LogException(exception, String.Empty);
            }
        }

        private Thread workThread;
        /// <summary>
        /// Body of the worker thread. It calls enrollmentProcessor.process again each time it
        /// returns, until isDisposed is set. An SDK or other exception is logged and ends the loop
        /// for good, while a thread abort ends it without logging.
        /// </summary>
        private void WorkFunc()
        {
            try
            {
                while (!isDisposed)
                {
                    enrollmentProcessor.process(streamDevice, recognitionCallback);
                }
            }
            catch (ThreadAbortException)
            {
            }
            catch (Cognitec.FRsdk.Exception exception)
            {
                AlrLogMgr.LogException(exception, String.Empty);
            }
            catch (Exception exception)
            {
                AlrLogMgr.LogException(exception, String.Empty);
            }
        }

        /// <summary>
        /// Reports grayscale as the pixel format of this analyst.
        /// </summary>
        public VAPixelFormat PixelFormat { get { return VAPixelFormat.Grayscale; } }


        private Guid Id = Guid.NewGuid();

        /// <summary>
        /// Tick of the last purge of lastTimeFaceIdentMap. ProcessFrame passes it by ref to
        /// Common.IsTimeOverRef.
        /// </summary>
        private int lastTimeFaceIdentMapCleared = Environment.TickCount;
        /// <summary>
        /// Interval between purges of lastTimeFaceIdentMap. Dispose also uses it as the maximum
        /// wait for the worker thread.
        /// </summary>
        private const int lastTimeFaceIdentMapClearDelayMs = 10000;
        private bool isDisposed;

        /// <summary>
        /// Finalizer path. The isDisposed check makes it a no-op after an explicit Dispose.
        /// </summary>
        ~FaceVACSRecognition()
        {
            Dispose();
        }

        /// <summary>
        /// The isDisposed check makes repeated calls return at once, so the instance counter is
        /// decremented only once per instance.
        /// </summary>
        public override void Dispose()
        {
            try
            {
                if (isDisposed)
                    return;

                isDisposed = true;

                // Once the last instance is disposed, the static database flags are reset so that a
                // new instance reloads the database and the population.
                if (Interlocked.Decrement(ref instanceCount) == 0)
                {
                    tryDataBaseInitialize = true;
                    dataBaseInitialized = false;
                }

                // The frame device is reset before the join, and the join waits at most 10000 ms
                // for the worker thread. Dispose continues after that time even if the thread is
                // still alive.
                if (streamDevice != null)
                    streamDevice.reset();
                if (workThread != null && workThread.IsAlive)
                    workThread.Join(lastTimeFaceIdentMapClearDelayMs);

                // The SDK objects are released by clearing their references. The worker loop stops
                // at its next isDisposed check, and ProcessFrame returns early because isDisposed
                // is already set.
                firPopulation = null;
                firBuilder = null;

                enrollmentProcessor = null;
                matchingEngine = null;
                systemConfig = null;

                PluginDefinition.Instances.Remove(this);

                // Forces a collection after the SDK references are dropped, then suppresses this
                // object's finalizer, since disposal has already run.
                GC.Collect();
                GC.SuppressFinalize(this);
            }
            catch (Exception exception)
            {
                AlrLogMgr.LogException(exception, String.Empty);
            }
        }

        /// <summary>
        /// Runs on the host's frame thread. It only purges old throttle entries and queues the
        /// frame, and the recognition itself happens on the worker thread.
        /// </summary>
        public override void ProcessFrame(ImageData image, MotionMap motionMap, BackgroundImage background)
        {
            try
            {
                // Frames without a motion map, frames before a successful Initialize and frames
                // after Dispose are all dropped.
                if (motionMap == null || !isInitialized || this.isDisposed)
                    return;

                var frameTimeStamp = image.Timestamp;
                var frameWidth = image.Width;
                var frameHeight = image.Height;
                var frameData = image.Data;

                lock (lastTimeFaceIdentMap)
                {
                    // A purge runs only when the map is non-empty and Common.IsTimeOverRef reports
                    // that the 10000 ms purge interval has passed. It then removes the entries
                    // whose last match is older than 3000 ms.
                    if (lastTimeFaceIdentMap.Count > 0 && Common.IsTimeOverRef(ref lastTimeFaceIdentMapCleared, lastTimeFaceIdentMapClearDelayMs))
                    {
                        var idsForClean = new List<Guid>();
                        // Keys are collected first and removed in a second loop, because removing
                        // keys while enumerating a Dictionary throws.
                        foreach (var keyVal in lastTimeFaceIdentMap)
                        {
                            if (Common.IsTimeOver(keyVal.Value, indentFaceFreqencyMs))
                                idsForClean.Add(keyVal.Key);
                        }

                        foreach (var idForClean in idsForClean)
                        {
                            lastTimeFaceIdentMap.Remove(idForClean);
                        }
                    }
                }

                // The frame keeps the host's timestamp, raw data and size, and is queued for the
                // worker's enrollment processor.
                var frame = new FaceVACSPlugin.Util.Frame(frameTimeStamp, frameData, frameWidth, frameHeight);
                streamDevice.FrameQueue.Enqueue(frame);
            }
            catch (Exception exception)
            {
                AlrLogMgr.LogException(exception, "Ошибка при попытке обработать кадр");
            }
        }

        /// <summary>
        /// Builds a face index for a person from their stored face images. It returns true only
        /// when the enrollment produced a FIR; that FIR is then stored both serialized in
        /// IndexBytes and built in Index. Any exception or an empty result gives false.
        /// </summary>
        private bool GenerateIndex(DBPerson person)
        {
            try
            {
                var facePatterns = person.FacePatterns;

                var count = facePatterns.Array.Count;

                // One sample per face pattern, in the same order as facePatterns.Array.
                var samples = new Cognitec.FRsdk.Sample[count];
                for (var i = 0; i < count; i++)
                {
                    var facePattern = facePatterns.Array[i];
                    var img = Cognitec.FRsdk.Jpeg.load(new MemoryStream(facePattern.CompressedFrame.Data));
                    // Without eye data the JPEG is enrolled as a plain image. With eye data, both
                    // eye positions and their confidences go with it as an annotated image.
                    if (facePattern.EyesInfo == null)
                    {
                        samples[i] = new Cognitec.FRsdk.Sample(img);
                    }
                    else
                    {
                        var location = new Location();
                        location.firstConfidence = (float)facePattern.EyesInfo.FirstConfidence;
                        location.first.x = (float)facePattern.EyesInfo.FirstX;
                        location.first.y = (float)facePattern.EyesInfo.FirstY;
                        location.secondConfidence = (float)facePattern.EyesInfo.SecondConfidence;
                        location.second.x = (float)facePattern.EyesInfo.SecondX;
                        location.second.y = (float)facePattern.EyesInfo.SecondY;

                        AlrLogMgr.LogDebug(string.Format("Добавляем AnnotatedImage Fx={0} Fy={1} Fc={2} Sx={3} Sy={4} Sc={5}",
                            facePattern.EyesInfo.FirstX,
                            facePattern.EyesInfo.FirstY,
                            facePattern.EyesInfo.FirstConfidence,
                            facePattern.EyesInfo.SecondX,
                            facePattern.EyesInfo.SecondY,
                            facePattern.EyesInfo.SecondConfidence));

                        var annotatedImage = new Cognitec.FRsdk.AnnotatedImage(img, location);
                        samples[i] = new Cognitec.FRsdk.Sample(annotatedImage);
                    }
                }

                // The enrollment runs on a thread pool thread with its own Processor, and this
                // thread blocks on the event until that work finishes.
                var waitHandle = new AutoResetEvent(false);
                var interceptProcessor = new Cognitec.FRsdk.Enrollment.Processor(systemConfig);

                var clb = new GenerateIndexCallback();

                ThreadPool.QueueUserWorkItem(
                    arg =>
                    {
                        try
                        {
                            interceptProcessor.process(samples, clb);
                        }
                        catch (Exception ex)
                        {
                            AlrLogMgr.LogException(ex, String.Empty);
                        }
                        // The event is set after the catch block, so WaitOne returns even when
                        // process throws. In that case the callback's Result is normally still
                        // null.
                        waitHandle.Set();
                    }
                    );

                waitHandle.WaitOne();
                waitHandle.Close();

                // A null Result means the enrollment produced no index, and the method falls
                // through to return false.
                if (clb.Result != null)
                {
                    var stream = new MemoryStream((int)clb.Result.size());
                    clb.Result.serialize(stream);

                    person.IndexBytes = stream.ToArray();
                    person.Index = clb.Result;

                    return true;
                }
            }
            catch (Cognitec.FRsdk.Exception exception)
            {
                AlrLogMgr.LogException(exception, String.Empty);
            }
            catch (Exception exception)
            {
                AlrLogMgr.LogException(exception, String.Empty);
            }

            return false;
        }

        /// <summary>
        /// Handles database commands under lockObj. The default result is a failed DBCommandResult.
        /// Successful changes are applied in the same order each time: the database first, then
        /// DBServerCache and LastDBCommandId, then the population.
        /// </summary>
        public override object ProcessCommand(object cmdObj)
        {
            var result = new DBCommandResult(false);

            // A non-command object is refused, and so is every command before any instance has
            // loaded the database.
            if (!(cmdObj is DBCommand) || !dataBaseInitialized)
                return result;

            lock (lockObj)
            {
                // A reload whose Id equals the last command applied is skipped, because the caches
                // already reflect that command.
                if (cmdObj is ReloadGroupsCacheCmd && (cmdObj as ReloadGroupsCacheCmd).Id == DBServerCache.LastDBCommandId)
                    return result;

                if (cmdObj is ReloadPersonsCacheCmd && (cmdObj as ReloadPersonsCacheCmd).Id == DBServerCache.LastDBCommandId)
                    return result;


                // Portraits are served from DBServerCache alone, without connecting to the
                // database.
                if (cmdObj is GetPortraitsCmd)
                {
                    var getPortraitsCmd = cmdObj as GetPortraitsCmd;
                    var dbPersons = DBServerCache.GetPersons(getPortraitsCmd.PersonIds);

                    var dictionary = new Dictionary<Guid, DB24BitImageCompressed>();
                    foreach (var dbPerson in dbPersons)
                    {
                        dictionary.Add(dbPerson.Id, dbPerson.CompressedPortrait);
                    }

                    return new GetPortraitsResult(dictionary);
                }

                // Every other command opens a new connection. The install directory is resolved
                // the same way as in Initialize, so it points at the same database file.
                using (var fdbQuery = new FDBQuery())
                {
                    var registryBase64 = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine,
                        Environment.Is64BitProcess ? RegistryView.Registry64 : RegistryView.Registry32);

                    string installDir = Path.Combine(
                        Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles),
                        "MacroscopFace" + "\\");

                    var registry = registryBase64.OpenSubKey(@"SOFTWARE\Macroscop\MacroscopFace\", false);
                    if (registry != null)
                    {
                        installDir = (string) registry.GetValue("Path", installDir);
                        registry.Close();
                    }
                    registryBase64.Close();

                    if (!fdbQuery.Connect(installDir + "/database/FRDatabase.fdb"))
                    {
                        AlrLogMgr.LogError("Не удалось подключиться к БД лиц.");
                        return result;
                    }

                    // For each group command, the database call comes first, and the cache and
                    // LastDBCommandId are updated only if that call succeeds.
                    if (cmdObj is AddGroupsCmd)
                    {
                        var addGroupsCmd = cmdObj as AddGroupsCmd;

                        if (!fdbQuery.AddGroups(addGroupsCmd.Groups))
                            return result;

                        DBServerCache.UpdateGroupsCache(addGroupsCmd.Groups);
                        DBServerCache.LastDBCommandId = ((AddGroupsCmd)cmdObj).Id;

                        result.IsOK = true;
                    }
                    else if (cmdObj is RemoveGroupsCmd)
                    {
                        var removeGroupsCmd = cmdObj as RemoveGroupsCmd;

                        if (!fdbQuery.RemoveGroups(removeGroupsCmd.Groups))
                            return result;

                        DBServerCache.UpdateGroupsCache(removeGroupsCmd.Groups);
                        DBServerCache.LastDBCommandId = ((RemoveGroupsCmd)cmdObj).Id;

                        result.IsOK = true;
                    }
                    else if (cmdObj is UpdateGroupsCmd)
                    {
                        var updateGroupsCmd = cmdObj as UpdateGroupsCmd;

                        if (!fdbQuery.UpdateGroups(updateGroupsCmd.Groups))
                            return result;

                        DBServerCache.UpdateGroupsCache(updateGroupsCmd.Groups);
                        DBServerCache.LastDBCommandId = ((UpdateGroupsCmd) cmdObj).Id;

                        result.IsOK = true;
                    }
                    else if (cmdObj is GetGroupsCmd)
                    {
                        List<DBGroup> dbGroups;
                        // Groups are read straight from the database rather than from the cache.
                        if (!fdbQuery.GetGroups(out dbGroups))
                            return result;

                        return new GetGroupsCmdResult(dbGroups);
                    }
                    else if (cmdObj is AddPersonsCmd)
                    {
                        var addPersonsCmd = cmdObj as AddPersonsCmd;
                        var dbPersons = addPersonsCmd.Persons;

                        // Indexes are built for every person before anything is written. The first
                        // failure returns (false, false), while a database failure afterwards
                        // returns (false, true), so the second flag tells the two cases apart.
                        foreach (var dbPerson in dbPersons)
                        {
                            if (!GenerateIndex(dbPerson))
                                return new PersonsCmdResult(false, false);
                        }

                        if (!fdbQuery.AddPersons(dbPersons))
                            return new PersonsCmdResult(false, true);


                        DBServerCache.UpdatePersonsCache(dbPersons);
                        DBServerCache.LastDBCommandId = ((AddPersonsCmd) cmdObj).Id;


                        // The cache is updated first and the population second, under the
                        // population's lock so that a match running at the same time sees either
                        // the old or the new entries. The serialized bytes are dropped once the
                        // FIR is in the population.
                        lock (firPopulation)
                        {
                            foreach (var dbPerson in dbPersons)
                            {
                                firPopulation.append(dbPerson.Index, dbPerson.Id.ToString());
                                dbPerson.IndexBytes = null;
                            }
                        }

                        result.IsOK = true;
                    }
                    else if (cmdObj is UpdatePersonsCmd)
                    {
                        var updateCmd = cmdObj as UpdatePersonsCmd;
                        var dbPersons = updateCmd.Persons;

                        var personIds = new List<Guid>();
                        foreach (var dbPerson in dbPersons)
                        {
                            personIds.Add(dbPerson.Id);
                            if (!GenerateIndex(dbPerson))
                                return new PersonsCmdResult(false, false);
                        }

                        if (!fdbQuery.UpdatePersons(dbPersons))
                            return new PersonsCmdResult(false, true);

                        DBServerCache.UpdatePersonsCache(dbPersons);
                        DBServerCache.LastDBCommandId = ((UpdatePersonsCmd)cmdObj).Id;


                        lock (firPopulation)
                        {
                            foreach (var dbPerson in dbPersons)
                            {
                                var firName = dbPerson.Id.ToString();
                                // Removing the old entry before appending the new one keeps a
                                // single population entry per person name.
                                firPopulation.remove(firName);
                                firPopulation.append(dbPerson.Index, firName);
                                dbPerson.IndexBytes = null;
                            }
                        }

                        // Clients are told which person ids changed. The same event is raised
                        // after a removal.
                        this.GenerateEvent(new UpdateClientsCacheEvent(personIds), false);

                        result.IsOK = true;
                    }
                    else if (cmdObj is GetPersonsCmd)
                    {
                        var getCmd = cmdObj as GetPersonsCmd;

                        List<DBPerson> dbPersons;
                        bool noPersonsAtAll;
                        // Filter, offset and count come from the command, so the result can be a
                        // single page of persons. The noPersonsAtAll flag is returned to the
                        // client.
                        if (!fdbQuery.GetPersons(getCmd.Filter, getCmd.Offset, getCmd.Count, out dbPersons, out noPersonsAtAll, false, true, false))
                            return result;

                        return new GetPersonsCmdResult(dbPersons, noPersonsAtAll);
                    }
                    else if (cmdObj is RemovePersonsCmd)
                    {
                        var removeCmd = cmdObj as RemovePersonsCmd;

                        var personIds = removeCmd.PersonIds;

                        if (!fdbQuery.RemovePersons(personIds))
                            return result;

                        DBServerCache.UpdatePersonsCache(removeCmd.PersonIds);
                        DBServerCache.LastDBCommandId = ((RemovePersonsCmd)cmdObj).Id;

                        // Each removed id's entry is taken out of the population under the
                        // population's lock.
                        lock (firPopulation)
                        {
                            foreach (var personId in personIds)
                            {
                                firPopulation.remove(personId.ToString());
                            }
                        }
                        this.GenerateEvent(new UpdateClientsCacheEvent(removeCmd.PersonIds), false);

                        result.IsOK = true;
                    }
                    else if (cmdObj is ReloadGroupsCacheCmd)
                    {
                        List<DBGroup> dbGroups;
                        fdbQuery.GetGroups(out dbGroups);
                        DBServerCache.SetGroupsCache(dbGroups);
                        DBServerCache.LastDBCommandId = (cmdObj as DBCommand).Id;
                    }
                    else if (cmdObj is ReloadPersonsCacheCmd)
                    {
                        List<DBPerson> dbPersons;
                        bool noPersonIndex;
                        fdbQuery.GetPersons(null, 0, 0, out dbPersons, out noPersonIndex, true, false, true);

                        // The new population is built in full before the swap, so matching keeps
                        // using the old one until the reload is complete.
                        var population = new Population(systemConfig);
                        foreach (var dbPerson in dbPersons)
                        {
                            // Индекс
                            var personIndex = firBuilder.build(new MemoryStream(dbPerson.IndexBytes));
                            dbPerson.Index = personIndex;
                            population.append(personIndex, dbPerson.Id.ToString());
                            dbPerson.IndexBytes = null;
                        }

                        // The lock is taken on the population being replaced. ProcessdFIR locks
                        // the object it copied, so a match already running finishes on the old
                        // population.
                        lock (firPopulation)
                        {
                            firPopulation = population;
                        }

                        // Unlike the Update calls, SetPersonsCache and SetGroupsCache are given
                        // the full lists just read from the database.
                        DBServerCache.SetPersonsCache(dbPersons);
                        DBServerCache.LastDBCommandId = (cmdObj as DBCommand).Id;
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Edits the plugin settings in a modal window. The channel and general settings objects
        /// are placed in a Settings object that serves as the window's DataContext.
        /// </summary>
        public override PluginSettings ShowSettings(Guid channel, ISettingsHost host, PluginSettings settings)
        {
            var window = new GUI.SettingsWindow();
            window.SetSettingsHost(host);

            // Создаем настройки и инициализируем DataContext для окна с этими настройками
            var walrusSettings = new Settings();
            if (settings.channelSpecificSettings != null)
            {
                walrusSettings.ChannelSettings = settings.channelSpecificSettings as ChannelSettings;
            }
            if (settings.generalSettings != null)
            {
                walrusSettings.GeneralSettings = settings.generalSettings as GeneralSettings;
            }
            window.DataContext = walrusSettings;
            window.ShowDialog();

            // The Settings values are written back after the window closes, whatever ShowDialog
            // returned.
            settings.channelSpecificSettings = walrusSettings.ChannelSettings;
            settings.generalSettings = walrusSettings.GeneralSettings;
            return settings;
        }
    }
}
