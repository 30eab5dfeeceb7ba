/// <summary>
/// Selects the running processes of one program by its process name (without ".exe").
/// </summary>
public class ProcessNameFilter
{
    public ProcessNameFilter(string processName)
    {
        ProcessName = processName;
    }

    public string ProcessName { get; private set; }
}
