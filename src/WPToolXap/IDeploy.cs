/*
 * COM contract for xap apps on a phone: deploy, uninstall, list installs, read a product ID, and
 * browse or change an app's files and folders.
 */
using System.Collections.Concurrent;
using System.Runtime.InteropServices;
using Microsoft.Phone.Tools;
using Newtonsoft.Json;


namespace WPToolXap
{    
    [GuidAttribute("8AC5940C-0CBE-45FB-9EF7-AE9F65F3D7AB")]
    public interface IDeploy
    {
        /// <summary>
        /// These dispatch IDs fix each member's identity for late-bound COM callers, so changing or
        /// reusing one breaks existing clients.
        /// </summary>
        [DispId(1)]
        int DeployXap(string xapfilepath);

        [DispId(2)]
        int UninstallXap(string pid);

        [DispId(3)]
        string GetInstallsApplications();                

        [DispId(4)]
        string GetXapProductID(string xapfilepath);

        [DispId(5)]
        string GetFiles(string productID, string selectedDirectory);

        [DispId(6)]
        string CreateDirectory(string productID, string parentName, string directoryName);

        [DispId(7)]
        string UploadFile(string productID, string sourcePath, string directoryName);

        [DispId(8)]
        string DeleteFile(string productID, string directoryOrFile, bool isDirectory);

        [DispId(9)]
        bool IsInstalledApplication(string productID);
    }
}
