/*
 * Holds the parameters that configure a training run: window size, counts of stages, weak
 * classifiers and threads, image limits, and per-stage error targets. Every public setter stores
 * its value and then raises PropertyChanged with the property's name, so a bound view picks up the
 * change. The copy constructor and LoadFromFile write the backing fields directly, so neither
 * raises change notifications. MessageEventArgs carries one text string for an event.
 */
using System;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Resources;

/// <summary>
/// Each setter passes its own property name as a string literal to PropertyChangedEventArgs, so
/// renaming a property also means editing that string, or listeners keyed on the name stop seeing
/// changes.
/// </summary>
public class TrainingSettings : INotifyPropertyChanged
{
    public int WeakClassifiersCount
    {
        get { return _weakClassifiersCount; }
        set { _weakClassifiersCount = value; if (PropertyChanged != null) PropertyChanged(this, new PropertyChangedEventArgs("WeakClassifiersCount")); }
    }

    public int WinW
    {
        get { return _winW; }
        set { _winW = value; if (PropertyChanged != null) PropertyChanged(this, new PropertyChangedEventArgs("WinW")); }
    }
    public int WinH
    {
        get { return _winH; }
        set { _winH = value; if (PropertyChanged != null) PropertyChanged(this, new PropertyChangedEventArgs("WinH")); }
    }
    public int SeedsCount
    {
        get { return _seedsCount; }
        set { _seedsCount = value; if (PropertyChanged != null) PropertyChanged(this, new PropertyChangedEventArgs("SeedsCount")); }
    }
    /// <summary>
    /// The backing field is _maxIterationAsins, but the notification uses this property's name.
    /// LoadFromFile has no key for this value, so only the setter or the copy constructor can
    /// change it.
    /// </summary>
    public int MaxIterationsSeedExpand
    {
        get { return _maxIterationAsins; }
        set { _maxIterationAsins = value; if (PropertyChanged != null) PropertyChanged(this, new PropertyChangedEventArgs("MaxIterationsSeedExpand")); }
    }
    public int ThreadsCount
    {
        get { return _threadsCount; }
        set { _threadsCount = value; if (PropertyChanged != null) PropertyChanged(this, new PropertyChangedEventArgs("ThreadsCount")); }
    }
    /// <summary>
    /// Backed by _maxStagesCount, which the file key MAXSTAGES sets, not a key named after this
    /// property.
    /// </summary>
    public int CascadesCount
    {
        get { return _maxStagesCount; }
        set { _maxStagesCount = value; if (PropertyChanged != null) PropertyChanged(this, new PropertyChangedEventArgs("CascadesCount")); }
    }
    public int LoadedImagesMaxCount
    {
        get { return _maxLoadedImagesCount; }
        set
        {
            _maxLoadedImagesCount = value;
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs("LoadedImagesMaxCount"));
        }
    }
    /// <summary>
    /// Read-only here: the value comes only from the default (-1.0), the copy constructor, or the
    /// file key MAXNEGATIVEIMAGESPERONEPOSITIVE, and it never raises PropertyChanged.
    /// </summary>
    public double QuotaOfNegImagesPerPos
    {
        get { return _quotaOfNegImagesPerPos; }
    }
    public bool IsNeedDeleteFailedPositiveSampleImages
    {
        get { return _isNeedDeleteFails; }
        set { _isNeedDeleteFails = value; if (PropertyChanged != null) PropertyChanged(this, new PropertyChangedEventArgs("IsNeedDeleteFailedPositiveSampleImages")); }
    }

    public double RequiredPosStageErr
    {
        get { return _posStageErr; }
        set
        {
            _posStageErr = value;
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs("RequiredPosStageErr"));
        }
    }
    public double RequiredNegStageErr
    {
        get { return _negStageErr; }
        set
        {
            _negStageErr = value;
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs("RequiredNegStageErr"));
        }
    }
    public double RequiredControlStageErr
    {
        get { return _controlStageErr; }
        set
        {
            _controlStageErr = value;
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs("RequiredControlStageErr"));
        }
    }
    public int MaxCellsCountInFeature
    {
        get { return _maxCellsCountInFeature; }
        set
        {
            _maxCellsCountInFeature = value;
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs("MaxCellsCountInFeature"));
        }
    }

    /// <summary>
    /// Raised only by the property setters, after the new value is stored.
    /// </summary>
    public event PropertyChangedEventHandler PropertyChanged;

    int _weakClassifiersCount, _winW, _winH, _maxStagesCount, _seedsCount, _maxIterationAsins, _threadsCount, _maxLoadedImagesCount;
    double _quotaOfNegImagesPerPos, _negStageErr, _posStageErr, _controlStageErr;
    int _maxCellsCountInFeature;
    bool _isNeedDeleteFails;

    /// <summary>
    /// Assigns the fields directly rather than through the setters, so no PropertyChanged is raised
    /// while the object is being built.
    /// </summary>
    public TrainingSettings()
    {
        _weakClassifiersCount = 30;
        _winW = 70;
        _winH = 134;
        _maxStagesCount = 10;
        _seedsCount = 10;
        _maxIterationAsins = 30;
        _threadsCount = 4;
        _maxCellsCountInFeature = 16;

        _quotaOfNegImagesPerPos = -1.0;
        _isNeedDeleteFails = true;
        _posStageErr = 0.0005;
        _negStageErr = 0.5;
        _controlStageErr = 0.333;
        _maxLoadedImagesCount = 12000;
    }
    /// <summary>
    /// Copies every setting field from src. The PropertyChanged event field is not copied, so the
    /// new object starts with no subscribers. _seedsCount is read through the property getter,
    /// which returns the same field.
    /// </summary>
    public TrainingSettings(TrainingSettings src)
    {
        _weakClassifiersCount = src._weakClassifiersCount;

        _winW = src._winW;

        _winH = src._winH;

        _maxStagesCount = src._maxStagesCount;

        _seedsCount = src.SeedsCount;

        _maxIterationAsins = src._maxIterationAsins;

        _threadsCount = src._threadsCount;

        _maxCellsCountInFeature = src._maxCellsCountInFeature;

        _quotaOfNegImagesPerPos = src._quotaOfNegImagesPerPos;

        _isNeedDeleteFails = src._isNeedDeleteFails;

        _posStageErr = src._posStageErr;

        _negStageErr = src._negStageErr;

        _controlStageErr = src._controlStageErr;

        _maxLoadedImagesCount = src._maxLoadedImagesCount;
    }

    /// <summary>
    /// Reads key=value lines and overwrites only the fields whose keys appear. Values are assigned
    /// as each line is read, so if a later line fails to parse and false is returned, the earlier
    /// lines have already been applied.
    /// </summary>
    public bool LoadFromFile(string path)
    {
        try
        {
            using (StreamReader sr = new StreamReader(path))
            {
                string s;

                while ((s = sr.ReadLine()) != null)
                {
                    // Only the first two pieces are used. For "WINW = 64" the key is "WINW" and
                    // the value is "64". Text after a second '=' is dropped. A line with no '='
                    // splits into one piece and is skipped.
                    string[] astring = s.Split('=');

                    if (astring.Length < 2)
                        continue;

                    // Upper-casing the trimmed key makes keys case-insensitive, so "winw" and
                    // "WinW" both match "WINW".
                    astring[0] = astring[0].Trim().ToUpper();
                    astring[1] = astring[1].Trim();

                    string value = astring[1];

                    // Keys that match no case are ignored silently. SeedsCount has no key, so a
                    // file cannot change it.
                    switch (astring[0])
                    {
                        case "WINW":
                            {
                                // Convert.ToInt32 throws on text such as "64.5" or an empty value.
                                // The exception is caught below and the method returns false.
                                _winW = Convert.ToInt32(value);
                                break;
                            }

                        case "WINH":
                            {
                                _winH = Convert.ToInt32(value);
                                break;
                            }

                        case "WEAKCLASSIFIERSCOUNT":
                            {
                                _weakClassifiersCount = Convert.ToInt32(value);
                                break;
                            }

                        case "MAXCELLSINFEATURE":
                            {
                                _maxCellsCountInFeature = Convert.ToInt32(value);
                                break;
                            }

                        case "MAXSTAGES":
                            {
                                _maxStagesCount = Convert.ToInt32(value);
                                break;
                            }

                        case "REQUIREDNEGSTAGEERR":
                            {
                                // The double keys are parsed with InvariantCulture, so "0.5" reads
                                // the same whatever the machine's locale is.
                                _negStageErr = Convert.ToDouble(value, CultureInfo.InvariantCulture);
                                break;
                            }

                        case "REQUIREDPOSSTAGEERR":
                            {
                                _posStageErr = Convert.ToDouble(value, CultureInfo.InvariantCulture);
                                break;
                            }

                        case "REQUIREDCONTROLSTAGEERR":
                            {
                                _controlStageErr = Convert.ToDouble(value, CultureInfo.InvariantCulture);
                                break;
                            }

                        case "MAXNEGATIVEIMAGESPERONEPOSITIVE":
                            {
                                _quotaOfNegImagesPerPos = Convert.ToDouble(value, CultureInfo.InvariantCulture);

                                break;
                            }

                        case "MAXLOADEDIMAGES":
                            {
                                _maxLoadedImagesCount = Convert.ToInt32(value);
                                break;
                            }

                        case "MAXTHREADS":
                            {
                                _threadsCount = Convert.ToInt32(value);
                                break;
                            }
                        // The key begins with an underscore, so the file line must include it. Any
                        // nonzero integer turns the flag on: "_DELETEFAILPOSITIVE=0" gives false
                        // and "=1" or "=2" gives true.
                        case "_DELETEFAILPOSITIVE":
                            {
                                _isNeedDeleteFails = Convert.ToInt32(value) != 0;
                                break;
                            }
                    }
                }

                sr.Close();
            }
        }
        catch
        {
            // Any exception, such as a missing file, an I/O error or an unparsable number, ends up
            // here. Fields already assigned keep their new values.
            return false;
        }

        return true;
    }
}

/// <summary>
/// Carries one string to event handlers. The field is readonly, so it is fixed when the object is
/// built.
/// </summary>
public class MessageEventArgs : EventArgs
{
    public readonly string message;

    /// <summary>
    /// The argument, despite being named path, is stored unchanged as the message text.
    /// </summary>
    public MessageEventArgs(String path)
    {
        message = path;
    }
}
