using System;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;

namespace Macroscop
{
    /// <summary>
    /// Loads the native libraries a plug-in ships beside its assembly (a vendor SDK's COM module and the DLLs it
    /// needs), so that their types can be used; a library that is not there or cannot be loaded gives false.
    /// </summary>
    public class DependenceLoader
    {
        private readonly string _directory;

        public DependenceLoader(Assembly assembly)
        {
            _directory = Path.GetDirectoryName(assembly.Location);
        }

        /// <summary>Loads a native library from beside the assembly.</summary>
        public bool Load(string fileName)
        {
            var path = Path.Combine(_directory, fileName);
            if (!File.Exists(path))
                return false;
            try
            {
                return LoadLibrary(path) != IntPtr.Zero;
            }
            catch (DllNotFoundException)
            {
                return false;
            }
        }

        /// <summary>Loads a COM module from beside the assembly, so that its classes are created from it.</summary>
        public bool LoadCom(string fileName)
        {
            return Load(fileName);
        }

        [DllImport("kernel32", SetLastError = true, CharSet = CharSet.Unicode)]
        private static extern IntPtr LoadLibrary(string fileName);
    }
}
