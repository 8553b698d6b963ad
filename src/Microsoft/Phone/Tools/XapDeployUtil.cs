/*
 * Handles command-line style requests to list phone devices and emulators, and to install, update,
 * launch or uninstall an app package on one of them. DoXapDeployCommand builds a fresh instance
 * using the UI culture's locale and resolves the target into a DeviceInfo when one is given. It
 * then dispatches on the command. Uninstall and launch parse the argument as a Guid and call Utils
 * directly. Install and update copy the package to a temp file, read its manifest and icon, and
 * hand both to Utils. The temp package and icon paths live in instance fields so
 * DeleteTemporaryFiles can remove them before a later install and after each install or update
 * command.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.CompilerServices;
using System.Threading;
using Microsoft.SmartDevice.MultiTargeting.Connectivity;

namespace Microsoft.Phone.Tools
{
    public class XapDeployUtil
    {
        private const string TemporaryCopiedXapName = "NormalApp";

        /// <summary>
        /// Set to true by DoXapDeployCommand and never reset in this code; being static, it is
        /// shared by every instance.
        /// </summary>
        public static bool DeployViaCommandLine;
        private Guid _appGuid;
        /// <summary>
        /// Created from the locale id; supplies the device list and the default device id for
        /// enumeration and target resolution.
        /// </summary>
        private readonly MultiTargetingConnectivity _connectivity;
        private string _iconFilePath;
        private string _temporaryXapFilePath;
        private string _xapArg;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public XapDeployUtil(int localeId)
        {
            this._connectivity = new MultiTargetingConnectivity(localeId);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void DoXapDeployCommand(EXapDeployCmd cmd, string cmdArg, TargetedDevice td, out string[] xapDeployResult)
        {
            DeviceInfo deviceInfo;
            DeployViaCommandLine = true;
            XapDeployUtil util = new XapDeployUtil(System.Threading.Thread.CurrentThread.CurrentUICulture.LCID);
            // Starts as an empty array so the out value is non-null for every command, not only
            // enumeration.
            xapDeployResult = new string[0];
            if (td != null)
            {
                deviceInfo = util.GetDeviceInfo(td);
            }
            else
            {
                // With no target, both id and name are null; enumeration ignores deviceInfo, and
                // the other commands pass it on unchanged.
                deviceInfo = new DeviceInfo(null, null);
            }
            // A cmd value with no case returns with the empty result and does nothing.
            switch (cmd)
            {
                case EXapDeployCmd.cmdUninstall:
                    // new Guid throws on malformed text before any device call is made, so a bad
                    // id never reaches the device.
                    util._appGuid = new Guid(cmdArg);
                    Utils.UninstallApplication(deviceInfo, util._appGuid);
                    return;

                case EXapDeployCmd.cmdEnumerateDevices:
                    xapDeployResult = util.EnumerateDevices();
                    return;

                case EXapDeployCmd.cmdLaunch:
                    util._appGuid = new Guid(cmdArg);
                    Utils.LaunchApplication(deviceInfo, util._appGuid);
                    return;

                case EXapDeployCmd.cmdUpdate:
                    // For update and install the argument is a package file path instead of an id.
                    // This instance runs no later command, so its temp files are deleted here.
                    util._xapArg = cmdArg;
                    try
                    {
                        util.UpdateApplication(deviceInfo, util._xapArg);
                    }
                    finally
                    {
                        util.DeleteTemporaryFiles();
                    }
                    return;

                case EXapDeployCmd.cmdInstallLaunch:
                    util._xapArg = cmdArg;
                    try
                    {
                        util.InstallApplication(deviceInfo, util._xapArg);
                    }
                    finally
                    {
                        util.DeleteTemporaryFiles();
                    }
                    return;
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private string[] EnumerateDevices()
        {
            List<string> list = new List<string>();
            foreach (ConnectableDevice device in this._connectivity.GetConnectableDevices(false))
            {
                list.Add(device.Name);
            }
            return list.ToArray();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private DeviceInfo GetDeviceInfo(TargetedDevice td)
        {
            // Each case either returns a device or falls through to the InvalidTargetDevice throw
            // at the end; an unlisted device kind also ends there.
            switch (td.device)
            {
                case ETypeOfDevice.tdIndexedDevice:
                    try
                    {
                        // Any failure here becomes InvalidTargetDeviceIndex. For example, index 3
                        // with only two connectable devices throws out of range and is reported
                        // that way.
                        ConnectableDevice device = this._connectivity.GetConnectableDevices(false)[td.deviceIndex];
                        return new DeviceInfo(device.Id, device.Name);
                    }
                    catch
                    {
                        throw new InfoException(InfoData.InvalidTargetDeviceIndex);
                    }

                case ETypeOfDevice.tdDefaultEmulator:
                    try
                    {
                        // If looking up the default fails, or the default is not an emulator, the
                        // code falls back to the first emulator in list order.
                        string defaultDeviceId = this._connectivity.GetDefaultDeviceId();
                        ConnectableDevice defaultDevice = this._connectivity.GetConnectableDevice(defaultDeviceId);
                        if (defaultDevice.IsEmulator())
                        {
                            return new DeviceInfo(defaultDevice.Id, defaultDevice.Name);
                        }
                    }
                    catch (Exception)
                    {
                    }
                    foreach (ConnectableDevice emulator in this._connectivity.GetConnectableDevices(false))
                    {
                        if (emulator.IsEmulator())
                        {
                            return new DeviceInfo(emulator.Id, emulator.Name);
                        }
                    }
                    break;

                case ETypeOfDevice.tdDefaultDevice:
                    // Picks the first non-emulator in list order; if every device is an emulator,
                    // the method throws InvalidTargetDevice.
                    foreach (ConnectableDevice phone in this._connectivity.GetConnectableDevices(false))
                    {
                        if (!phone.IsEmulator())
                        {
                            return new DeviceInfo(phone.Id, phone.Name);
                        }
                    }
                    break;
            }
            throw new InfoException(InfoData.InvalidTargetDevice);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void InstallApplication(DeviceInfo deviceInfo, string xapFilePath)
        {
            Guid? productId;
            Version requiredDeviceVersion;
            bool isNative;
            if (!File.Exists(xapFilePath))
            {
                throw new InfoException(InfoData.SpecifiedXapFileNotFound);
            }
            // Clears any temp files left by an earlier call on this instance before the path
            // fields are overwritten and lose track of them.
            this.DeleteTemporaryFiles();
            this._temporaryXapFilePath = Path.GetTempFileName();
            // GetTempFileName has already created an empty file, so the copy must be allowed to
            // overwrite it.
            File.Copy(xapFilePath, this._temporaryXapFilePath, true);
            // Clears attributes such as read-only that the copy carries over from the source, so
            // the temp file can later be deleted.
            File.SetAttributes(this._temporaryXapFilePath, FileAttributes.Normal);
            Utils.ReadWMAppManifestXaml(this._temporaryXapFilePath, out productId, out requiredDeviceVersion, out isNative);
            // The icon is extracted before the product id is checked, so an invalid package still
            // leaves the icon path recorded for cleanup.
            this._iconFilePath = Utils.ExtractIconFile(this._temporaryXapFilePath);
            if (productId == null)
            {
                throw new InfoException(InfoData.XapFileIsInvalid);
            }
            Utils.InstallApplication(deviceInfo, productId.Value, requiredDeviceVersion, "(Glue Assembly)", this._iconFilePath, this._temporaryXapFilePath, isNative);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void DeleteTemporaryFiles()
        {
            // File.Exists returns false for a null path, so this does nothing before any package
            // has been copied.
            if (File.Exists(this._temporaryXapFilePath))
            {
                File.Delete(this._temporaryXapFilePath);
            }
            if (File.Exists(this._iconFilePath))
            {
                File.Delete(this._iconFilePath);
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void UpdateApplication(DeviceInfo deviceInfo, string xapFilePath)
        {
            Guid? productId;
            Version requiredDeviceVersion;
            bool isNative;
            if (!File.Exists(xapFilePath))
            {
                throw new InfoException(InfoData.SpecifiedXapFileNotFound);
            }
            this.DeleteTemporaryFiles();
            this._temporaryXapFilePath = Path.GetTempFileName();
            File.Copy(xapFilePath, this._temporaryXapFilePath, true);
            File.SetAttributes(this._temporaryXapFilePath, FileAttributes.Normal);
            Utils.ReadWMAppManifestXaml(this._temporaryXapFilePath, out productId, out requiredDeviceVersion, out isNative);
            this._iconFilePath = Utils.ExtractIconFile(this._temporaryXapFilePath);
            if (productId == null)
            {
                throw new InfoException(InfoData.XapFileIsInvalid);
            }
            // Same preparation as InstallApplication, but no required device version is passed on
            // to Utils.
            Utils.UpdateApplication(deviceInfo, productId.Value, "(Glue Assembly)", this._iconFilePath, this._temporaryXapFilePath, isNative);
        }
    }
}
