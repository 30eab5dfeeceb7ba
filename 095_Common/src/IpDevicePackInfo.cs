/*
 * Finds the installed IP device pack through the machine registry and reads its file and product
 * versions from the pack's two named library DLLs. InstallPath reads the registry key for the
 * current process bitness. ReadVersions then searches that folder recursively, requires all
 * matching DLLs to share one file version, and fills both version fields together. Results are
 * cached in fields after the first successful read. FileVersion and ProductVersion throw when the
 * pack is missing or inconsistent, while the Version property turns those two exception types into
 * null.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Gardalor.PlatformDependent.IpDevicePack.Exceptions;
using Microsoft.Win32;
using CommonTools.RegistryKey;
using JetBrains.Annotations;

public class IpDevicePackInfo
{
    [CanBeNull]
    private string _installPath;

    [CanBeNull]
    private System.Version _fileVersion;

    [CanBeNull]
    private System.Version _productVersion;

    [CanBeNull]
    public System.Version FileVersion()
    {
        if (_fileVersion != null)
            return _fileVersion;

        ReadVersions();
        return _fileVersion;
    }

    [CanBeNull]
    public System.Version ProductVersion()
    {
        if (_productVersion != null)
            return _productVersion;

        ReadVersions();

        return _productVersion;
    }

    /// <summary>
    /// The pack's version as the server reports it; null when the pack is not installed or its version
    /// cannot be read.
    /// </summary>
    [CanBeNull]
    public System.Version Version
    {
        get
        {
            try
            {
                return ProductVersion();
            }
            catch (IpDevicePackNotFoundException)
            {
                return null;
            }
            catch (BadIpDevicePackException)
            {
                return null;
            }
        }
    }

    [CanBeNull]
    public string InstallPath()
    {
        // A null or empty path is not cached, so the registry is read again on every call until a
        // path is found.
        if (!string.IsNullOrEmpty(_installPath))
            return _installPath;

        _installPath = ReadInstallPathFromRegistry();
        return _installPath;
    }
    private void ReadVersions()
    {
        var installPath = InstallPath();
        if (string.IsNullOrEmpty(installPath))
            throw new IpDevicePackNotFoundException();

        string fileVersion = null;
        string productVersion = null;
        var dllFiles = GetDllFiles(installPath);
        var files = dllFiles as System.IO.FileInfo[] ?? dllFiles.ToArray();
        // At least two matching DLLs are needed. Because the search is recursive, two copies of
        // the same library name in different subfolders also satisfy this count.
        if (files.Count() < 2)
            throw new BadIpDevicePackException("В папке установки ip device pack не найдены рабочие файлы dll");

        foreach (var file in files)
        {
            var versionInfo = System.Diagnostics.FileVersionInfo.GetVersionInfo(file.FullName);
            var currentFileVersion = versionInfo.FileVersion;
            // The product version is overwritten on each pass, so the value kept comes from the
            // last file enumerated. Only file versions are compared between files.
            productVersion = versionInfo.ProductVersion;
            if (fileVersion == null)
            {
                fileVersion = currentFileVersion;
            }
            else if (currentFileVersion != fileVersion)
            {
                throw new BadIpDevicePackException("Обнаружено, что версии сборок внутри ip device pack не совпадают");
            }
        }

        if (string.IsNullOrEmpty(fileVersion) || string.IsNullOrEmpty(productVersion))
            throw new BadIpDevicePackException("Не удалось определить версию ip device pack");

        // The Version constructor throws unless the string is a dotted numeric version of two to
        // four parts, so a value such as "1.2.3.4.5" fails here.
        _fileVersion = new System.Version(fileVersion);
        _productVersion = new System.Version(productVersion);
    }

    [NotNull]
    private IEnumerable<FileInfo> GetDllFiles([NotNull] string rootPath)
    {
        var dir = new DirectoryInfo(rootPath);
        var files = dir.GetFiles("*.dll", SearchOption.AllDirectories);
        foreach (var file in files)
        {
            if (file.Name == IpDevicePackFiles.Names.PrimaryLibrary() || file.Name == IpDevicePackFiles.Names.SecondaryLibrary())
                yield return file;
        }

    }

    [CanBeNull]
    private static string ReadInstallPathFromRegistry()
    {
        // The registry view matches the process bitness, and the key name carries the same x64 or
        // x86 suffix. As a result, a 32-bit process looks up the x86 pack entry in the 32-bit
        // view.
        var baseKey = Microsoft.Win32.RegistryKey.OpenBaseKey(Microsoft.Win32.RegistryHive.LocalMachine, Environment.Is64BitProcess ? RegistryView.Registry64 : RegistryView.Registry32);
        Microsoft.Win32.RegistryKey subKey;
        string path = null;
        var architecture = Environment.Is64BitProcess ? "x64" : "x86";
        var keyPath = RegistryPaths.GetBrandRootPath(string.Format("IPDevicePack_{0}", architecture), RegistryKeyLocation.Default);

        if ((subKey = baseKey.OpenSubKey(keyPath, false)) != null)
        {
            // A missing Path value gives null. InstallPath passes that null on, and ReadVersions
            // turns it into IpDevicePackNotFoundException.
            path = (string)subKey.GetValue("Path", null);
            subKey.Dispose();
        }
        baseKey.Dispose();
        return path;
    }
}
