public class CascadeDetector :
    IClusterClassifier
{
    public CascadeClassifier
        Cascade;

    private readonly IProcessingContext _context;

    private readonly IObjectList _objectList;

    public CascadeDetector(string path)
    {
        Cascade =
            new CascadeClassifier(path);

        _context =
            new ScannerFactory();

        _objectList =
            _context.GetObjectList();

        // The object list is shifted by the cascade window size, so the cascade must be built
        // before this call.
        _objectList.ShiftRange(
            Cascade.GetWindowWidth(),
            Cascade.GetWindowHeight()
        );
    }

    public CascadeDetector(TrainingSettings settings)
    {
        Cascade =
            new CascadeClassifier(settings);
        _context = new ScannerFactory();
        _objectList =
            _context.GetObjectList();
        // Same shift as in the path constructor, using the window size taken from the training
        // settings.
        _objectList.ShiftRange(
            Cascade.GetWindowWidth(),
            Cascade.GetWindowHeight()
        );
    }

    public int GetWindowWidth()
    {
        return Cascade.GetWindowWidth();
    }

    public int GetWindowHeight()
    {
        return Cascade.GetWindowHeight();
    }

    public int ObjectId { get { return GetWindowWidth(); } }

    public int ClusterId { get { return GetWindowHeight(); } }

    public IProcessingContext Features
    {
        get { return _context; }
    }

    public IObjectList Objects
    {
        get { return _objectList; }
    }

    /// <summary>
    /// Поиск объектов на картинке
    /// </summary>
    /// <param name="image">Картинка</param>
    /// <param name="width">Ширина картинки</param>
    /// <param name="height">Высота картинки</param>
    /// <returns>Список найденных объектов</returns>
    public System.Collections.Generic.List<DetectedObjectBase>
        GetObjects(IFrameProcessor image, int width, int height)
    {
        return Cascade.GetObjects(image, width, height);
    }

    /// <summary>
    /// Проверка одного окна
    /// </summary>
    /// <param name="image">Пробная картинка</param>
    /// <param name="x"></param>
    /// <param name="y"></param>
    /// <param name="scale">Масштаб фичей </param>
    /// <param name="score">Средний результат ступеней</param>
    /// <param name="layers">результат каждого слоя</param>
    /// <returns> =-1,если подходящих объектов не найдено </returns>
    public int Classify(IFrameProcessor image, int x, int y, double scale, out double score, System.Collections.Generic.List<LayerStack> layers)
    {
        return Cascade.Classify(image, x, y, scale, out score, layers);
    }

    public void Update(IFrameProcessor image)
    {
        Cascade.Update(image);
    }

    /// <summary>
    /// Always 0, so this detector sets no lower height limit.
    /// </summary>
    public double GetMinHeight()
    {
        return 0d;
    }
}
