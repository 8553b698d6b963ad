// Stand-in for the phone SDK's connectivity interfaces (no registry serves them): only the members
// that WPToolXap calls. The classes in RemoteDevice.cs implement them on this machine's disk.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;

namespace Microsoft.SmartDevice.Connectivity.Interface
{
    public interface IDevice
    {
        ISystemInfo GetSystemInfo();
        bool IsApplicationInstalled(Guid productId);
        IRemoteApplication GetApplication(Guid productId);
        Collection<IRemoteApplication> GetInstalledApplications();
        IRemoteApplication InstallApplication(Guid productId, Guid instanceId, string genre, string iconPath, string xapPath);
        void Disconnect();
    }

    public interface ISystemInfo
    {
        int OSMajor { get; }
        int OSMinor { get; }
    }

    public interface IRemoteApplication
    {
        Guid ProductID { get; }
        void Launch();
        void Uninstall();
        void UpdateApplication(string genre, string iconPath, string xapPath);
        IRemoteIsolatedStorageFile GetIsolatedStore();
        void UpdateInstalledFilesInfo(string[] localPaths, string[] packageRelativePaths);
        int UpdateInstalledFiles(string[] localPaths, string[] packageRelativePaths);
    }

    public interface IRemoteIsolatedStorageFile
    {
        List<IRemoteFileInfo> GetDirectoryListing(string path);
        bool DirectoryExists(string path);
        bool FileExists(string path);
        void CreateDirectory(string path);
        void DeleteDirectory(string path);
        void DeleteFile(string path);
        void ReceiveFile(string remotePath, string localPath, bool overwrite);
        void SendFile(string localPath, string remotePath, bool overwrite);
    }

    public interface IRemoteFileInfo
    {
        string Name { get; }
        bool IsDirectory();
        long Length { get; }
        FileAttributes FileAttribute { get; }
    }
}
