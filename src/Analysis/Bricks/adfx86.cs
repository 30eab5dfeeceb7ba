namespace Analysis.Bricks {
  /// <summary>Задает режим аппроксимации построенного векторного контура.</summary>
  public enum ApproximationMode {
    /// <summary>Не выполняет аппроксимацию.</summary>
    CODE,
    /// <summary>Не выполняет аппроксимацию.</summary>
    APPROX_NONE,
    /// <summary>Упрощенный алгоритм аппроксимации.</summary>
    APPROX_SIMPLE,
    /// <summary>Алгоритм на основе контрольных точек Teh и Chin (вычисления cos).</summary>
    APPROX_TC89_L1,
    /// <summary>Алгоритм на основе контрольных точек Teh и Chin (вычисления xK * cos).</summary>
    APPROX_TC89_KCOS,
    /// <summary>Использовать все точки контура.</summary>
    RUNS
  }

  /// <summary>Задает "предустановки" анализтра классификации объектов по размерам аппроксимированного контура.</summary>
  public enum ClassificationPreset : int {
    /// <summary>Внутренняя шкала, пересчитывается в зависимости от других настроек анализа классификации.</summary>
    Default,
    /// <summary>Лица с угла наклона до 30 град.</summary>
    FaceDetector,
    /// <summary>Лица с углом наклона менее 10 град.</summary>
    OldFaceDetector
  }

  /// <summary>Задает стандартные операции сравнения для анализа движения (трекинга объектов).</summary>
  public enum ComparisonMethod : int {
    /// <summary>Коэффициент корреляции Пирсона.</summary>
    Correll,
    /// <summary>Мера Хи-квадарат.</summary>
    ChiSqr,
    /// <summary>Метрика пересечения гистограмм.</summary>
    Intersect,
    /// <summary>Дистанция Бхатачария.</summary>
    Bhattacharyya
  }

  /// <summary>Задает критерий выбора наилучшей кандидатуры для контура</summary>
  public enum ContourSelect {
    /// <summary>Максимальная площадь контура.</summary>
    MaxArea,
    /// <summary>Максимальный линейный размер контура.</summary>
    MaxLinearSize,
    /// <summary>Максимальная длина контура на основе цепного кода (не анализируется на объектах с самопересечением).</summary>
    MaxLength
  }

  /// <summary>Задает режим анализа признаков движения объекта.</summary>
  public enum SODMotionAnalyseMode {
    /// <summary>Анализ не выполняется.</summary>
    NoAnalyse = 0,
    /// <summary>Признаки всегда формируются при детектировании объектов фона.</summary>
    Always = 1,
    /// <summary>Признаки выполняются по формуле.</summary>
    ByDetectionTime = 2
  }

  /// <summary>Задает варианты вычисления моментов контура при поиске совпадений оригиналу.</summary>
  public enum ShapeMatchingMethod : int {
    /// <summary>Вариант ного метода 1.</summary>
    ContoursMatchI1 = 1,
    /// <summary>Вариант ного метода 2.</summary>
    ContoursMatchI2,
    /// <summary>Вариант ного метода 3.</summary>
    ContoursMatchI3
  }

  /// <summary>Задает "предустановки" для детектора движения объектов.</summary>
  public enum TrackingPreset : int {
    /// <summary>Подвижные объекты.</summary>
    MotionObjects,
    /// <summary>Объекты детектирования (лица).</summary>
    DetectorObjects
  }

  /// <summary>Задает состояние плавного обновления фона.</summary>
  public enum UpdateState {
    /// <summary>Подготовка задачи обновления фона.</summary>
    Preparing,
    /// <summary>Выполняется расчет обновления.</summary>
    Updating,
    /// <summary>Подготовка завершилась, обновление не выполнялось.</summary>
    Ready
  }
}
