// Stand-in for a phone or emulator reached through the connectivity layer: each installed app is
// a folder, named by its product id, in the device's folder. It holds the package (package.xap),
// the icon (icon.png), the files sent after install, and its isolated store (IsolatedStore).
// Launches are appended to launches.txt in the device's folder.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using Microsoft.SmartDevice.Connectivity.Interface;

namespace Microsoft.SmartDevice.Connectivity
{
    internal class RemoteDevice : IDevice, ISystemInfo
    {
        private readonly string folder;
        private readonly Version osVersion;

        internal RemoteDevice(string folder, Version osVersion)
        {
            this.folder = folder;
            this.osVersion = osVersion;
        }

        public int OSMajor
        {
            get { return this.osVersion.Major; }
        }

        public int OSMinor
        {
            get { return this.osVersion.Minor; }
        }

        public ISystemInfo GetSystemInfo()
        {
            return this;
        }

        public bool IsApplicationInstalled(Guid productId)
        {
            return Directory.Exists(this.AppFolder(productId));
        }

        public IRemoteApplication GetApplication(Guid productId)
        {
            if (!this.IsApplicationInstalled(productId))
            {
                throw new InvalidOperationException("The application " + productId + " is not installed.");
            }
            return new RemoteApplication(productId, this.folder);
        }

        public Collection<IRemoteApplication> GetInstalledApplications()
        {
            Collection<IRemoteApplication> applications = new Collection<IRemoteApplication>();
            string[] appFolders = Directory.GetDirectories(this.folder);
            Array.Sort(appFolders, StringComparer.Ordinal);
            foreach (string appFolder in appFolders)
            {
                applications.Add(new RemoteApplication(Guid.Parse(Path.GetFileName(appFolder)), this.folder));
            }
            return applications;
        }

        /// <summary>
        /// Ignores instanceId and genre and only copies the package and icon into a folder, unlike
        /// the SDK's device, which installs the XAP on the phone or emulator.
        /// </summary>
        public IRemoteApplication InstallApplication(Guid productId, Guid instanceId, string genre, string iconPath, string xapPath)
        {
            // A newly installed app's store holds an empty folder Shared, as on a phone.
            Directory.CreateDirectory(Path.Combine(this.AppFolder(productId), RemoteApplication.StoreFolder, "Shared"));
            RemoteApplication application = new RemoteApplication(productId, this.folder);
            application.UpdateApplication(genre, iconPath, xapPath);
            return application;
        }

        /// <summary>
        /// Does nothing in this stub, unlike the SDK's device, which closes its connection.
        /// </summary>
        public void Disconnect()
        {
        }

        private string AppFolder(Guid productId)
        {
            return Path.Combine(this.folder, productId.ToString());
        }
    }

    internal class RemoteApplication : IRemoteApplication
    {
        internal const string StoreFolder = "IsolatedStore";

        private readonly string deviceFolder;
        private readonly string folder;

        internal RemoteApplication(Guid productId, string deviceFolder)
        {
            this.ProductID = productId;
            this.deviceFolder = deviceFolder;
            this.folder = Path.Combine(deviceFolder, productId.ToString());
        }

        public Guid ProductID { get; private set; }

        /// <summary>
        /// Only appends the product id to launches.txt, unlike the SDK, which starts the app on the
        /// device.
        /// </summary>
        public void Launch()
        {
            File.AppendAllText(Path.Combine(this.deviceFolder, "launches.txt"), this.ProductID + Environment.NewLine);
        }

        public void Uninstall()
        {
            Directory.Delete(this.folder, true);
        }

        /// <summary>
        /// Ignores genre and copies files, unlike the SDK, which reinstalls the app on the device.
        /// </summary>
        public void UpdateApplication(string genre, string iconPath, string xapPath)
        {
            File.Copy(xapPath, Path.Combine(this.folder, "package.xap"), true);
            File.Copy(iconPath, Path.Combine(this.folder, "icon.png"), true);
        }

        public IRemoteIsolatedStorageFile GetIsolatedStore()
        {
            return new RemoteIsolatedStorageFile(Path.Combine(this.folder, StoreFolder));
        }

        public void UpdateInstalledFilesInfo(string[] localPaths, string[] packageRelativePaths)
        {
            this.CopyInstalledFiles(localPaths, packageRelativePaths);
        }

        /// <summary>
        /// Returns the number of files that could not be copied: 0 when all were.
        /// </summary>
        public int UpdateInstalledFiles(string[] localPaths, string[] packageRelativePaths)
        {
            return this.CopyInstalledFiles(localPaths, packageRelativePaths);
        }

        private int CopyInstalledFiles(string[] localPaths, string[] packageRelativePaths)
        {
            int missing = 0;
            for (int i = 0; i < localPaths.Length; i++)
            {
                if (!File.Exists(localPaths[i]))
                {
                    missing++;
                    continue;
                }
                string target = Path.Combine(this.folder, packageRelativePaths[i].Replace('\\', '/'));
                Directory.CreateDirectory(Path.GetDirectoryName(target));
                File.Copy(localPaths[i], target, true);
            }
            return missing;
        }
    }

    /// <summary>
    /// One app's isolated store over a folder. Paths are relative to the store's root, with
    /// backslashes or slashes; null, "" and "\" are the root.
    /// </summary>
    internal class RemoteIsolatedStorageFile : IRemoteIsolatedStorageFile
    {
        private readonly string root;

        internal RemoteIsolatedStorageFile(string root)
        {
            this.root = root;
        }

        public List<IRemoteFileInfo> GetDirectoryListing(string path)
        {
            DirectoryInfo directory = new DirectoryInfo(this.LocalPath(path));
            if (!directory.Exists)
            {
                throw new DirectoryNotFoundException("No folder " + path + " in the isolated store.");
            }
            string relative = Relative(path);
            string prefix = relative.Length == 0 ? "\\" : "\\" + relative.Replace('/', '\\') + "\\";
            List<IRemoteFileInfo> listing = new List<IRemoteFileInfo>();
            foreach (FileSystemInfo entry in directory.GetFileSystemInfos())
            {
                listing.Add(new RemoteFileInfo(prefix + entry.Name, entry));
            }
            return listing;
        }

        public bool DirectoryExists(string path)
        {
            return Directory.Exists(this.LocalPath(path));
        }

        public bool FileExists(string path)
        {
            return File.Exists(this.LocalPath(path));
        }

        public void CreateDirectory(string path)
        {
            Directory.CreateDirectory(this.LocalPath(path));
        }

        public void DeleteDirectory(string path)
        {
            Directory.Delete(this.LocalPath(path), true);
        }

        public void DeleteFile(string path)
        {
            if (!this.FileExists(path))
            {
                throw new FileNotFoundException("No file " + path + " in the isolated store.");
            }
            File.Delete(this.LocalPath(path));
        }

        public void ReceiveFile(string remotePath, string localPath, bool overwrite)
        {
            File.Copy(this.LocalPath(remotePath), localPath, overwrite);
        }

        public void SendFile(string localPath, string remotePath, bool overwrite)
        {
            File.Copy(localPath, this.LocalPath(remotePath), overwrite);
        }

        private static string Relative(string path)
        {
            return (path ?? string.Empty).Replace('\\', '/').Trim('/');
        }

        private string LocalPath(string path)
        {
            string relative = Relative(path);
            return relative.Length == 0 ? this.root : Path.Combine(this.root, relative);
        }
    }

    internal class RemoteFileInfo : IRemoteFileInfo
    {
        private readonly FileSystemInfo entry;

        internal RemoteFileInfo(string name, FileSystemInfo entry)
        {
            this.Name = name;
            this.entry = entry;
        }

        public string Name { get; private set; }

        public long Length
        {
            get { return this.entry is FileInfo ? ((FileInfo)this.entry).Length : 0; }
        }

        public FileAttributes FileAttribute
        {
            get { return this.entry.Attributes; }
        }

        public bool IsDirectory()
        {
            return this.entry is DirectoryInfo;
        }
    }
}
