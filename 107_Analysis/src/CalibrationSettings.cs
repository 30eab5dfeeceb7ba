using Gardalor.Analysis;

public class CalibrationSettings
{
    /// <summary>
    /// Дополнительный параметр анализа.
    /// Зерновой коэффициент.
    /// </summary>
    public float LowerBoundX;
    /// <summary>
    /// Дополнительный параметр анализа.
    /// Размер ядра.
    /// </summary>
    public float UpperBoundX;
    /// <summary>
    /// Дополнительный параметр анализа.
    /// </summary>
    public float LowerBoundY;
    /// <summary>
    /// Дополнительный параметр анализа.
    /// </summary>
    public float UpperBoundY;
    /// <summary>
    /// Дополнительный параметр анализа.
    /// </summary>
    public bool IsEnabled;
    /// <summary>
    /// Дополнительный параметр анализа.
    /// </summary>
    public SelectionState Selection;
    /// <summary>
    /// Дополнительный параметр анализа.
    /// </summary>
    public Gardalor.Analysis.CamerasPositions CameraPlacement;
    /// <summary>
    /// Сохранить результаты анализа
    /// </summary>
    public bool IsActive;
    /// <summary>
    /// Для картинки с дистанцией
    /// Расстояние с которого нужно визуализировать (мин)
    /// </summary>
    public double Offset;
    public const string CalibrationPrefix = "cc";
    /// <summary>
    /// Конфигурационный файл калибровки
    /// </summary>
    public const string CalibrationFileName = "cl.xml";
    /// <summary>
    /// Дополнительный параметр анализа.
    /// </summary>
    public IAnalysisHost Storage = new DefaultStorage();
    /// <summary>
    /// Дополнительный параметр анализа.
    /// </summary>
    public IRegionExtractorFactory Cache = new ResultCache();

    /// <summary>
    /// The precision bounds are empirical. Both lower bounds start at 0.01 (1/100) and both upper
    /// bounds at 1.
    /// </summary>
    public CalibrationSettings()
    {
        //переменные, управляющие точностью анализа (эмпирические)
        LowerBoundX = 1f / 100f;		//зерновой коэффициент 
        UpperBoundX = 1f;				//размер ядра
        LowerBoundY = 1f / 100f;
        UpperBoundY = 1.0f;

        IsEnabled = false;

        // Selection starts as null, so code that reads it has to handle having no selection.
        Selection = null;

        CameraPlacement = CamerasPositions._Lumiera; // определяем какая камера лумьера 3/4

        //сохранять ли результат
        IsActive = true;

        // An Offset of 0.0 means the distance picture is drawn from zero.
        Offset = 0.0;
    }

    /// <summary>
    /// Copies every setting from the snapshot except IsActive. Storage and Cache are not copied
    /// either; they keep their field initializers, so each instance gets its own new DefaultStorage
    /// and ResultCache.
    /// </summary>
    public CalibrationSettings(SettingsSnapshot a)
    {
        LowerBoundY = a.LowerBoundY;
        UpperBoundY = a.UpperBoundY;
        LowerBoundX = a.LowerBoundX;
        UpperBoundX = a.UpperBoundX;
        IsEnabled = a.IsEnabled;
        Selection = a.Selection;
        CameraPlacement = a.CameraPlacement;
        // IsActive is always set to true here rather than copied from the snapshot, so a snapshot
        // cannot turn off saving of results.
        IsActive = true;
        Offset = a.Offset;
    }
}
