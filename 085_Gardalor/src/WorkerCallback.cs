/// <summary>
/// A parameterless, void-returning delegate for callbacks that carry no data.
/// </summary>
public delegate void WorkerCallback();
