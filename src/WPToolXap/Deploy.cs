/*
 * A COM-visible class that drives app deployment and isolated-storage file management on a
 * connected phone or emulator. The two package methods copy a .xap file to a temp file, read its
 * manifest and icon through Utils, and keep both paths in instance fields so that CleanUpTempFiles
 * can delete them at the start of the next package call. The remaining methods parse a product ID,
 * take the first device from Utils.GetDevices, and look up the app. They then call Utils or
 * RemoteStorageHelper and turn the outcome into numeric InfoData codes or short status strings.
 * Progress and errors go to the console and to LogHelper.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using Microsoft.SmartDevice.Connectivity;
using Microsoft.SmartDevice.Connectivity.Interface;
using Microsoft.Phone.Tools;
using Newtonsoft.Json;
using WPHelper;
using RemoteFileService;

namespace WPToolXap
{
    /// <summary>
    /// With ClassInterfaceType.None, COM clients reach members only through IDeploy, and the fixed
    /// Guid gives the class a stable CLSID.
    /// </summary>
    [Guid("7855061E-C5E4-4056-8ED3-0A1334F65B4C")]
    [ClassInterface(ClassInterfaceType.None)]
    public class Deploy : IDeploy
    {
        /// <summary>
        /// Icon extracted by the last DeployXap or GetXapProductID call; it is kept across calls
        /// only so that CleanUpTempFiles can delete it.
        /// </summary>
        string iconFilePath;
        /// <summary>
        /// Temp copy of the package from the last DeployXap or GetXapProductID call, shared with
        /// CleanUpTempFiles in the same way.
        /// </summary>
        string tempXapFile;

        /// <summary>
        /// Returns an int taken from InfoData, or the raw codes 20024 or 20025 for two families of
        /// install errors. Validation failures return before any device is contacted.
        /// </summary>
        public int DeployXap(string xapfilepath)
        {
            WriteBlob("Deploying xap");
            xapfilepath = xapfilepath.Trim();

            // Substring(1, Length - 2) drops the first and last characters. An input matching both
            // tests comes out shortened, and a path that then does not exist takes the
            // XapFileNotFound branch below.
            if (xapfilepath.StartsWith("@zipu:") && xapfilepath.EndsWith("ping"))
            {
                xapfilepath = xapfilepath.Substring(1, xapfilepath.Length - 2);
            }

            if (!File.Exists(xapfilepath))
            {
                WriteBlob("Pinged");
                return (int)InfoData.XapFileNotFound;
            }

            // Runs before tempXapFile is reassigned, so the copy and icon file from the previous
            // call are deleted; files from the final call stay until the next call.
            CleanUpTempFiles();

            try
            {
                // GetTempFileName creates an empty file with a unique name; the package is copied
                // over it.
                tempXapFile = Path.GetTempFileName();
                // Overwrite must be true because GetTempFileName has already created the
                // destination file.
                File.Copy(xapfilepath, tempXapFile, true);
                // Clears attributes such as read-only carried over from the source, so that the
                // copy can later be deleted by CleanUpTempFiles.
                File.SetAttributes(tempXapFile, FileAttributes.Normal);

                Guid? productGuid;
                Version version = null;
                Boolean isNative;

                Utils.ReadWMAppManifestXaml(tempXapFile, out productGuid, out version, out isNative);

                iconFilePath = Utils.ExtractIconFile(tempXapFile);

                // Installing needs all three manifest and icon values; if any one is missing, the
                // package counts as invalid.
                if (!productGuid.HasValue || iconFilePath == null || version == null)
                {
                    WriteBlob("Invalid xapfilepath as input parameter");
                    return (int)InfoData.XapFileIsInvalid;
                }

                DeviceInfo[] devices = Utils.GetDevices();
                // Only the first device is used. An empty array throws here, and the outer catch
                // turns that into OtherError.
                DeviceInfo device = devices[0];
                try
                {
                    Utils.InstallApplication(device,
                        productGuid.Value,
                        version,
                        "Caption",
                        iconFilePath,
                        tempXapFile,
                        isNative);

                    WriteBlob("Deployment is Successful.");
                    return (int)InfoData.Complete;
                }
                catch (Exception err)
                {
                    WriteBlob(err.Message);
                    // The match is on message text only, and it ignores case.
                    if (err.Message.ToLower().Contains(
                        "already installed"))
                    {
                        return 20024;
                    }
                    else if (err.Message.Contains("0x87AD000B") ||
                        err.Message.ToLower().Contains("nullreferenceexception") ||
                        err.Message.ToLower().Contains("the app manifest file does not have the same app version and package version"))
                    {
                        return 20025;
                    }
                    else
                    {
                        return (int)InfoData.OtherError;
                    }
                }
            }
            catch (Exception err)
            {
                // Catches failures in copying, manifest reading, icon extraction or device lookup.
                // Install errors are handled by the inner catch.
                WriteBlob(err.Message);

                return (int)InfoData.OtherError;
            }
        }

        /// <summary>
        /// Takes the product ID as a GUID string. A string that does not parse gives PidError
        /// before any device is contacted.
        /// </summary>
        public int UninstallXap(string pid)
        {
            try
            {
                WriteBlob("Uninstall Xap");

                Guid productGuid;
                if (!Guid.TryParse(pid, out productGuid))
                {
                    WriteBlob("Unable to parse the ProductID provided as argument.");
                    return (int)InfoData.PidError;
                }

                // The device lookup sits inside the outer try, so an empty device list yields
                // OtherError rather than an exception.
                DeviceInfo[] devices = Utils.GetDevices();
                DeviceInfo device = devices[0];
                try
                {
                    Utils.UninstallApplication(device, productGuid);
                    WriteBlob("Uninstall Successful");
                    return (int)InfoData.Complete;
                }
                catch (Exception err)
                {
                    WriteBlob(err.Message);
                    return (int)InfoData.OtherError;
                }
            }
            catch (Exception err)
            {
                WriteBlob(err.Message);
                return (int)InfoData.OtherError;
            }
        }

        /// <summary>
        /// Returns the string from Utils.GetInstallsApplications unchanged, or a fixed error string
        /// if that call throws.
        /// </summary>
        public string GetInstallsApplications()
        {
            DeviceInfo[] devices = null;
            DeviceInfo device = null;
            string jsonString = string.Empty;

            WriteBlob("trying to get the installed applications");

            // This lookup sits outside the try, so an exception from GetDevices, or an empty array
            // at devices[0], reaches the caller.
            devices = Utils.GetDevices();
            device = devices[0];

            try
            {
                var installedApps = Utils.GetInstallsApplications(device);
                WriteBlob(string.Format("App : {0}", installedApps));

                jsonString = installedApps;

            }
            catch (Exception er)
            {
                // Only the HResult is logged here, not the message.
                WriteBlob(string.Format("error {0}", er.HResult));
                jsonString = "{ error : 99999 }";
            }

            return jsonString;
        }

        /// <summary>
        /// Always returns a string. It is either the product GUID in its default hyphenated form or
        /// a numeric InfoData code converted to text, so callers tell the two apart by content.
        /// </summary>
        public string GetXapProductID(string xapfilepath)
        {
            WriteBlob("Retrieving product guid");
            xapfilepath = xapfilepath.Trim();

            // Uses the same trimming rule as DeployXap: the first and last characters are removed.
            if (xapfilepath.StartsWith("@zipu:") && xapfilepath.EndsWith("ping"))
            {
                xapfilepath = xapfilepath.Substring(1, xapfilepath.Length - 2);
            }

            if (!File.Exists(xapfilepath))
            {
                WriteBlob("Pinged");
                return ((int)InfoData.XapFileNotFound).ToString();
            }

            CleanUpTempFiles();

            Guid? productGuid = null;

            try
            {
                tempXapFile = Path.GetTempFileName();
                File.Copy(xapfilepath, tempXapFile, true);
                File.SetAttributes(tempXapFile, FileAttributes.Normal);

                Version version = null;
                bool isNative;
                Utils.ReadWMAppManifestXaml(tempXapFile, out productGuid, out version, out isNative);

                // The icon is extracted and tracked even though only the GUID is checked, so the
                // next CleanUpTempFiles call deletes it along with the temp copy.
                iconFilePath = Utils.ExtractIconFile(tempXapFile);

                // Unlike DeployXap, a missing icon or version does not make the package invalid
                // here.
                if (!productGuid.HasValue)
                {
                    WriteBlob("Invalid xapfilepath as input parameter");
                    return ((int)InfoData.XapFileIsInvalid).ToString();
                }

                return productGuid.Value.ToString();
            }
            catch (Exception er)
            {
                WriteBlob(er.Message);
                return ((int)InfoData.OtherError).ToString();
            }
        }

        /// <summary>
        /// File.Exists returns false for null, so the first call, made before either field is set,
        /// deletes nothing.
        /// </summary>
        private void CleanUpTempFiles()
        {
            if (File.Exists(tempXapFile)) File.Delete(tempXapFile);

            if (File.Exists(iconFilePath)) File.Delete(iconFilePath);

        }

        /// <summary>
        /// The argument is written as it is and is never used as a format string, so braces in
        /// messages are printed literally.
        /// </summary>
        private void WriteBlob(string format)
        {
            Console.WriteLine(format);
            LogHelper.Write(format);
        }

        /// <summary>
        /// Any failure counts as "not installed": a bad GUID, no device, or an exception during
        /// lookup.
        /// </summary>
        public bool IsInstalledApplication(string productID)
        {
            Guid appGuid;

            if (!Guid.TryParse(productID,out appGuid))
            {
                return false;
            }

            IRemoteApplication remoteApp = null;
            try
            {
                DeviceInfo[] devices = Utils.GetDevices();
                DeviceInfo device = devices[0];

                // The result depends only on whether Utils.GetApplication returns an object.
                remoteApp = Utils.GetApplication(device, appGuid);
                return remoteApp != null;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Returns the serialized JsonFile list for selectedDirectory. If the app is not found or
        /// the list is null or empty, it returns an empty string. Any exception gives a fixed error
        /// string.
        /// </summary>
        public string GetFiles(string productID, string selectedDirectory)
        {
            Guid appGuid;

            string jsonResult=string.Empty;

            if (!Guid.TryParse(productID,out appGuid))
            {
                return "{ error : 'Unable to parse the ProductID provided as argument.' }";
            }

            try
            {
                IRemoteApplication remoteApp = null;
                DeviceInfo[] devices = Utils.GetDevices();
                DeviceInfo device = devices[0];

                remoteApp = Utils.GetApplication(device, appGuid);
                if (remoteApp != null)
                {
                    List<JsonFile> files = RemoteStorageHelper.GetJsonFileList(remoteApp, selectedDirectory);
                    // An empty list yields an empty string, not "[]".
                    if (files != null && files.Count > 0)
                    {
                        jsonResult = JsonConvert.SerializeObject(files);
                    }
                }
            }
            catch (Exception er)
            {
                jsonResult = "{ error : 'could not parse file list' }";
                LogHelper.Write(er, new[] { "Error" });
            }

            return jsonResult;
        }

        /// <summary>
        /// Creates directoryName inside the directory named by the last segment of parentName. An
        /// empty parentName means the root.
        /// </summary>
        public string CreateDirectory(string productID, string parentName, string directoryName)
        {
            Guid appGuid;
            IRemoteFileInfo createdDirectory = null;

            if (!Guid.TryParse(productID,out appGuid))
            {
                return "{ 'error' : 'Unable to parse the ProductID provided as argument.' }";
            }

            // Forward slashes become backslashes first, so "a/b" is treated like "a\b".
            parentName = parentName.Replace("/", @"\");
            // A leading backslash is added only to single-segment names: "Docs" becomes "\Docs",
            // while "a\b" is left as it is.
            if (!String.IsNullOrEmpty(parentName) && !parentName.Contains(@"\") && parentName.Substring(0, 1) != @"\") {
                parentName = @"\" + parentName;
            }

            try
            {
                DeviceInfo[] devices = Utils.GetDevices();
                DeviceInfo device = devices[0];

                IRemoteApplication remoteApp = Utils.GetApplication(device, appGuid);
                if (remoteApp != null)
                {
                    // The path is split at its last backslash. For example, "\Docs" gives parent
                    // "" and target "Docs", and "a\b" gives parent "a" and target "b".
                    int lastIndex = parentName.LastIndexOf('\\');

                    string parentPath = string.Empty;
                    string newDirectory = string.Empty;

                    if (lastIndex > -1)
                    {
                        parentPath = parentName.Substring(0, lastIndex);
                        newDirectory = parentName.Substring(lastIndex + 1);
                    }
                    else
                    {
                        parentPath = parentName;

                        // An empty parentName leaves parentPath null, which selects the root
                        // branch below.
                        if (String.IsNullOrEmpty(parentName))
                        {
                            parentPath = null;
                        }
                        else
                        {
                            newDirectory = parentName;
                        }
                    }

                    List<IRemoteFileInfo> dirList = RemoteStorageHelper.ListDirectoryFiltered(remoteApp, parentPath, true);

                    // The root needs no listed parent, so a directory can be made in an empty
                    // store; any other parent has to be found in the listing.
                    if (dirList != null)
                    {
                        if (parentPath == null)
                        {
                            createdDirectory = RemoteStorageHelper.GetOrCreateFileInfo(remoteApp, null, directoryName);
                        }
                        else
                        {
                            foreach (IRemoteFileInfo remoteFile in dirList)
                            {
                                // The target is compared with the final name component of each
                                // listed entry, ignoring case. Each match calls
                                // GetOrCreateFileInfo, and the result of the last match is the one
                                // kept.
                                if (String.Compare(newDirectory, new FileInfo(remoteFile.Name).Name, true) == 0)
                                {
                                    createdDirectory = RemoteStorageHelper.GetOrCreateFileInfo(remoteApp, remoteFile, directoryName);
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception er)
            {
                createdDirectory = null;
                LogHelper.Write(er, new[] { "Error" });
                // An exception returns "Failed" at once. The other failure cases reach the same
                // string through the null check below.
                return "{ Status: 'Failed'}  ";
            }

            if (createdDirectory != null)
            {
                return "{ Status: 'Success' }";
            }
            return "{ Status: 'Failed'}  ";

        }

        /// <summary>
        /// Sends the local file at sourcePath into a directory of the app's storage, using the same
        /// path normalization and parent matching as CreateDirectory.
        /// </summary>
        public string UploadFile(string productID, string sourcePath, string directoryName)
        {
            Guid appGuid;
            IRemoteFileInfo createdFile = null;

            if (!Guid.TryParse(productID,out appGuid))
            {
                return "{ Status: 'Unable to parse the ProductID provided as argument.' }";
            }

            // Uses the same normalization as CreateDirectory: slashes become backslashes, and
            // single-segment names get a leading backslash.
            directoryName = directoryName.Replace("/", @"\");

            if (!String.IsNullOrEmpty(directoryName) && !directoryName.Contains(@"\") && directoryName.Substring(0, 1) != @"\")
            {
                directoryName = @"\" + directoryName;
            }

            try
            {
                DeviceInfo[] devices = Utils.GetDevices();
                DeviceInfo device = devices[0];

                IRemoteApplication remoteApp = Utils.GetApplication(device, appGuid);
                if (remoteApp != null)
                {
                    // Same split as CreateDirectory: "\Images" gives parent "" and target
                    // "Images", and "" gives a null parent.
                    int lastIndex = directoryName.LastIndexOf('\\');

                    string parentPath = string.Empty;
                    string newDirectory = string.Empty;

                    if (lastIndex > -1)
                    {
                        parentPath = directoryName.Substring(0, lastIndex);
                        newDirectory = directoryName.Substring(lastIndex + 1);
                    }
                    else
                    {
                        parentPath = directoryName;

                        if (String.IsNullOrEmpty(directoryName))
                        {
                            parentPath = null;
                        }
                        else
                        {
                            newDirectory = directoryName;
                        }
                    }

                    List<IRemoteFileInfo> dirList = RemoteStorageHelper.ListDirectoryFiltered(remoteApp, parentPath, true);

                    if (dirList != null)
                    {
                        // As in CreateDirectory, only a null parent (an empty directoryName)
                        // means the root; "\Name" (parent "") uploads into "Name".
                        if (parentPath == null)
                        {
                            // Copy to root folder
                            createdFile = RemoteStorageHelper.SendFileAndGetInfo(remoteApp, null, sourcePath);
                        }
                        else
                        {
                            foreach (IRemoteFileInfo remoteFile in dirList)
                            {
                                if (String.Compare(newDirectory, new FileInfo(remoteFile.Name).Name, true) == 0)
                                {
                                    // Each entry whose name matches, ignoring case, receives the
                                    // file, and the file info from the last match is kept.
                                    createdFile = RemoteStorageHelper.SendFileAndGetInfo(remoteApp, remoteFile, sourcePath);
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception er)
            {
                createdFile = null;
                LogHelper.Write(er, new[] { "Error" });
            }

            // Success depends only on a returned file info; no matching directory or a missing
            // app gives "Failed".
            if (createdFile != null)
            {
                return "{ Status: 'Success' }" ;
            }
            return "{ Status: 'Failed' }"           ;

        }

        /// <summary>
        /// Deletes a file or directory tree in the app's storage. isDirectory is passed through to
        /// DeleteDirectoryTree.
        /// </summary>
        public string DeleteFile(string productID, string directoryOrFile, bool isDirectory)
        {
            Guid appGuid;
            string result;

            if (!Guid.TryParse(productID,out appGuid))
            {
                return "{ Status: 'Unable to parse the ProductID provided as argument.' }";
            }

            // Only a missing leading backslash is added here. Unlike the other path methods,
            // forward slashes are not converted, and the empty string is passed through unchanged.
            if (!String.IsNullOrEmpty(directoryOrFile) && directoryOrFile.Substring(0, 1) != @"\") {
                directoryOrFile = @"\" + directoryOrFile;
            }

            try
            {
                DeviceInfo[] devices = Utils.GetDevices();
                DeviceInfo device = devices[0];

                IRemoteApplication remoteApp = Utils.GetApplication(device, appGuid);

                if (remoteApp != null)
                {
                    // Success means only that DeleteDirectoryTree returned without throwing.
                    RemoteStorageHelper.DeleteDirectoryTree(remoteApp, directoryOrFile, isDirectory);
                    result = "{ Status: 'Success' }";
                }
                else
                {
                    result = "{ Status: 'Failed' }";
                }
            }
            catch (Exception er)
            {
                // The failure text here has no space after the colon, so it differs from the
                // "Failed" string returned when the app is not found.
                result = "{ Status:'Failed' }";
                LogHelper.Write(er, new[] { "Error" });
            }

            return result;
        }
    }
}
