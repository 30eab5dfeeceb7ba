using System.Diagnostics;

namespace Gardalor
{
    /// <summary>
    /// Starts the program's processes and finds running ones (the guardian's and the standalone server's process
    /// service; 095's ProcessManager implements it).
    /// </summary>
    public interface IManagedProcessService
    {
        /// <summary>Every running process of the name, whatever folder it was started from; the caller disposes them.</summary>
        Process[] GetProcessesByName(ProcessName processName);

        void StartProcess(ProcessStartInfo startInfo);
    }

    /// <summary>A program's process name: its start file's name without the extension, as the process list shows it.</summary>
    public class ProcessName
    {
        /// <summary>The product's own program.</summary>
        public const string Brirarel = "Brirarel";

        public ProcessName(string name)
        {
            Name = System.IO.Path.GetFileNameWithoutExtension(name);
        }

        public string Name { get; private set; }
    }
}
