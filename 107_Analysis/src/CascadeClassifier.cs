/*
 * Evaluates a cascade of Classifier2 stages on image windows. The window size is fixed either by
 * the settings constructor or by the first stage added, and later stages must match it. Stages
 * come from files sc0.sc, sc1.sc, … or from AddStage. Update must come before classification so
 * that stages refresh for the image size. GetObjects calls Update itself, then slides the window
 * over every position at scale 1 and passes each one through Classify.
 */
using System;
using System.IO;
using System.Collections.Generic;

public class CascadeClassifier
    : IClusterClassifier
{
    private readonly TrainingSettings _settings;
    /// <summary>
    /// False until a window size is fixed. Once it is true, AddStage throws on any stage whose
    /// window differs.
    /// </summary>
    private bool _windowLocked;

    public int GetWindowWidth()
    {
        return _settings.WinW;
    }

    public int GetWindowHeight()
    {
        return _settings.WinH;
    }

    public int ObjectId { get { return _settings.WinW; } }

    public int ClusterId { get { return _settings.WinH; } }

    /// <summary>
    /// The image size seen by the last Update. A value of -1 means nothing is cached, so the next
    /// Update refreshes all stages.
    /// </summary>
    private int _lastImageWidth = -1;
    private int _lastImageHeight = -1;

    // ступени детектора
    public readonly List<Classifier2> Stages
        = new List<Classifier2>();

    /// <summary>
    /// Создать неинициализированный детектор с заданным окном
    /// </summary>
    public CascadeClassifier(TrainingSettings settings)
    {
        _settings = settings;
        // The window is locked at once, so every stage added later must already match WinW and
        // WinH.
        _windowLocked = true;
    }

    /// <summary>
    /// Загрузить классификатор из каталога
    /// </summary>
    /// <param name="directory">Путь к каталогу</param>
    public CascadeClassifier(string directory)
    {
        // The lock stays false here, so the first stage loaded sets the window size and each later
        // stage must match it.
        _settings = new TrainingSettings();

        int index = 0;
        bool loaded = false;
        bool searching = true;
        // Scans sc0.sc, sc1.sc, … in order. Before any stage is found, gaps are skipped up to
        // index 1001. After that, the first missing index ends the scan. For example, if only
        // sc2.sc and sc3.sc exist, indexes 2 and 3 load and the scan stops at sc4.sc.
        while (true == searching)
        {
            string stagePath = GetStagePath(directory, index);
            if (false == File.Exists(stagePath))
            {
                if (true == loaded || index > 1000)
                {
                    searching = false;
                }
                index++;
                continue;
            }

            try
            {
                Classifier2 stage =
                    new Classifier2(stagePath);
                AddStage(stage);
                if (false == loaded)
                {
                    loaded = true;
                    _settings.WinW = stage.WindowWidth;
                    _settings.WinH = stage.WindowHeight;
                }
            }
            catch (Exception)
            {
                // Any failure, including a window mismatch thrown by AddStage, surfaces as a
                // FileLoadException that names the stage file.
                throw new FileLoadException(
                    "Не удалась загрузка ступени классификатора из файла " + stagePath
                );
            }

            index++;
        }

        if (false == loaded)
        {
            throw new FileLoadException("Каталог " + directory + " не содержит классификаторов ");
        }
    }

    private string GetStagePath(string directory, int index)
    {
        return Path.Combine(directory, "sc" + index + ".sc");
    }

    /// <summary>
    /// Загрузить детектор из файлов каталога
    /// </summary>
    /// <param name="settings">Описатель окна объектов детектора</param>
    /// <param name="directory">Путь к каталогу классификатора</param>
    public CascadeClassifier(TrainingSettings settings, string directory)
    {
        _settings = settings;

        bool searching = true;
        int index = 0;
        // Stops at the first missing file, or at the first stage that fails to load or to match
        // the window. Such failures are swallowed, so Stages may stay empty. The first stage may
        // also replace the window carried in settings.
        while (true == searching)
        {
            if (true == File.Exists(Path.Combine(directory, "sc" + index + ".sc")))
            {
                try
                {
                    Classifier2 stage =
                        new Classifier2(
                            Path.Combine(directory, "sc" + index + ".sc")
                        );
                    AddStage(stage);
                    index++;
                }
                catch (Exception)
                {
                    searching = false;
                }
            }
            else
            {
                searching = false;
            }
        }
    }

    public void AddStage(Classifier2 stage)
    {
        // A mismatching window is adopted only while the window is unlocked. The lock is set after
        // any successful add.
        if (stage.WindowWidth != _settings.WinW ||
            stage.WindowHeight != _settings.WinH)
        {
            if (true == _windowLocked)
            {
                throw new Exception("Загружается классификатор с неправильным окном");
            }

            _settings.WinW = stage.WindowWidth;
            _settings.WinH = stage.WindowHeight;
        }
        _windowLocked = true;
        Stages.Add(stage);
        // Invalidates the Update cache, so the new stage gets its positions on the next Update
        // unless an image reports width -1.
        _lastImageWidth = -1;
    }

    public void RemoveLastStage()
    {
        if (Stages.Count < 1)
        {
            return;
        }

        Stages.RemoveAt(Stages.Count - 1);
    }

    public void Update(IFrameProcessor image)
    {
        if (image.ImageWidth == _lastImageWidth &&
            image.ImageHeight == _lastImageHeight)
        {
            return;
        }

        foreach (
            Classifier2 stage in Stages)
        {                
            stage.UpdateRectPos(image);
        }

        _lastImageWidth = image.ImageWidth;
        _lastImageHeight = image.ImageHeight;
    }


    /// <summary>
    /// Проверка окна всеми ступенями
    /// </summary>
    /// <param name="layers">Если не null, то тут вернется, на каком слое детектор отказал</param>
    /// <returns>=-1 не пройден кандидат</returns>
    public int Classify(
        IFrameProcessor image,
        int x, int y, double scale, out double score, List<LayerStack> layers)
    {
        // Runs stages in order until one returns a negative result. The score adds up every stage
        // that ran, including the rejecting one, and on rejection it stays that partial sum.
        int stageResult = 0;
        int stageIndex = 0;
        score = 0;
        while (stageIndex < Stages.Count && stageResult >= 0)
        {
            double stageScore;
            stageResult = Stages[stageIndex].IsObject(
                image, x, y, scale, out stageScore, layers);
            score += stageScore;
            stageIndex++;
        }

        if (stageResult < 0)
        {
            return -1;
        }

        // A passing window gets the mean stage score and class index 0. For example, three stages
        // scoring 0.6, 0.9 and 0.3 give 0.6. With no stages this is 0/0, which yields NaN.
        score /= Stages.Count;
        return 0;
    }

    public int EvaluateWithDebug(
        IFrameProcessor image,
        int x, int y, double scale, ref string debugInfo)
    {
        // Runs the same stage loop without scoring. It returns the last stage's result, which is
        // negative if a stage rejected and 0 when there are no stages. Each stage receives
        // debugInfo by reference.
        int result = 0;
        int stageIndex = 0;
        while (stageIndex < Stages.Count && result >= 0)
        {
            result = Stages[stageIndex].IsObject(image, x, y, scale, ref debugInfo);
            stageIndex++;
        }

        return result;
    }

    /// <summary>
    /// Перебирает все положения окна детектора на картинке в масштабе 1
    /// </summary>
    /// <param name="image">Картинка</param>
    /// <param name="width">Ширина картинки</param>
    /// <param name="height">Высота картинки</param>
    /// <returns> Список объектов, найденный во входной картинке</returns>
    public List<DetectedObjectBase> GetObjects(
            IFrameProcessor image, int width, int height)
    {
        int winWidth = _settings.WinW ;
        int winHeight = _settings.WinH;
        Update(image);
        List<DetectedObjectBase> objects = new List<DetectedObjectBase>();
        // Visits every top-left corner where the window fits inside width × height. A 100 × 80
        // image with a 24 × 24 window gives 77 × 57 positions, and an image smaller than the
        // window gives none.
        for (int y = 0; y < height - winHeight + 1; y++)
        {
            for (int x = 0; x < width - winWidth + 1; x++)
            {
                double score;
                int classIndex = Classify(image, x, y, 1.0, out score, null);
                if (classIndex != -1)
                {
                    DetectedObjectBase item = ClassTable.InvokeFactory(x, y, winWidth, winHeight, 1.0, classIndex, score);
                    objects.Add(item);
                }
            }
        }
        return objects;
    }

    public int ScaleWidth(double scale, double factor)
    {
        // The cast truncates toward zero: WinW 24, scale 1.5 and factor 0.9 give 32.4, so the
        // result is 32.
        return (int) (_settings.WinW * scale * factor);
    }

    public int ScaleHeight(double scale, double factor)
    {
        return (int) (_settings.WinH * scale * factor);
    }

    public System.Drawing.Rectangle GetScaledRect(int x, int y, double scale, double factor)
    {
        return new System.Drawing.Rectangle(
            (int) (x * scale * factor),
            (int) (y * scale * factor),
            ScaleWidth(scale, factor),
            ScaleHeight(scale, factor)
            );
    }

    public double GetMinHeight()
    {
        return 0;
    }
}
