using Newtonsoft.Json;

/// <summary>
/// Настройки области детекции.
/// </summary>
internal class DetectionSettings2
{
    /// <summary>
    /// Идентификатор области.
    /// </summary>
    [JsonProperty("ID")]
    public int Id { get; set; }

    /// <summary>
    /// Признак включения.
    /// </summary>
    [JsonProperty("Enabled")]
    public bool Enabled { get; set; }

    /// <summary>
    /// Чувствительность.
    /// </summary>
    [JsonProperty("Sensitivity")]
    public int Sensitivity { get; set; }

    /// <summary>
    /// Процент.
    /// </summary>
    [JsonProperty("Percentage")]
    public int Percentage { get; set; }

    /// <summary>
    /// Порог времени.
    /// </summary>
    [JsonProperty("TimeThreshold")]
    public int TimeThreshold { get; set; }

    /// <summary>
    /// Количество точек.
    /// </summary>
    [JsonProperty("PointNum")]
    public int PointNum { get; set; }

    /// <summary>
    /// Точки области.
    /// </summary>
    [JsonProperty("PointList")]
    public AreaPoint[] PointList { get; set; }

    /// <summary>
    /// Приоритет.
    /// </summary>
    [JsonProperty("Priority")]
    public int Priority { get; set; }

    /// <summary>
    /// Количество целей.
    /// </summary>
    [JsonProperty("Num")]
    public int Num { get; set; }

    /// <summary>
    /// Фильтры целей детекции.
    /// </summary>
    [JsonProperty("DetectTargetList")]
    public DetectionFilter[] DetectTargetList { get; set; }
}
