using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text;
using Microsoft.SmartDevice.MultiTargeting.Connectivity;
using Microsoft.SmartDevice.Connectivity.Interface;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Xml;
using System.Xml.XPath;
using System.Diagnostics;
using PackageStore;

namespace Microsoft.Phone.Tools
{
	public static class Utils
	{
		private const string DefaultAppIconResource = "Microsoft.Phone.Tools.DefaultAppIcon.png";
		private const string XapManifestFilePath = "WMAppManifest.xml";
		private const string DefaultAppIconFile = "ApplicationIcon.png";
		private const string NativeElementPath = "//App";
		private const string ManifestVersionAttributeName = "AppPlatformVersion";
		private const string NativeApplicationType = "Modern Native";
		private const string ProductIdAttributeName = "ProductID";
		private const string RuntimeType = "RuntimeType";

		public static int errorCode = 0;
		internal const string TargetedDeviceArgDevice = "de";
		internal const string TargetedDeviceArgEmulator = "xd";

		private const string MDILFileListFile = @"MDILFileList.xml";
		private static readonly Version mediumTrustMinVersion;
		
		static Utils()
		{
			errorCode = 0;
			mediumTrustMinVersion = new Version(8, 0);
		}

		/// <summary>
		/// Extracts a single file from the XAP into the given directory
		/// </summary>
		/// <param name="xapPath">Path to XAP file</param>
		/// <param name="fileName">Relative name of the file inside the XAP</param>
		/// <param name="baseDirectory">Directory that will store the file</param>
		/// <returns>true if the file was found in the XAP and extracted</returns>
		[MethodImpl(MethodImplOptions.NoInlining)]
		private static bool ExtractFile(string xapPath, string fileName, string baseDirectory)
		{
			try
			{
				using (FileStream fsXap = new FileStream(xapPath, FileMode.Open, FileAccess.Read))
				{
					Stream entry = new PackageReader(fsXap).OpenEntry(fileName);
					if (entry == null)
					{
						return false;
					}

					// Entry names come from the package, so a name with ".." or a rooted path
					// could resolve outside baseDirectory; such entries are reported as not
					// extracted and nothing is written.
					string targetPath = Path.Combine(baseDirectory, fileName);
					if (!IsWithinDirectory(baseDirectory, targetPath))
					{
						return false;
					}

					if (!Directory.Exists(Path.GetDirectoryName(targetPath)))
					{
						Directory.CreateDirectory(Path.GetDirectoryName(targetPath));
					}

					// An entry whose name ends in a separator is a directory; its folder has just
					// been created, so it counts as extracted without writing a file.
					if (!string.IsNullOrWhiteSpace(Path.GetFileName(targetPath)))
					{
						using (FileStream fs = new FileStream(targetPath, FileMode.Create))
						{
							entry.CopyTo(fs);
						}
					}

					return true;
				}
			}
			catch (Exception ex)
			{
				// Failures are not thrown to the caller: the HRESULT is left in the shared
				// errorCode and false is returned. errorCode is never reset here, so a stale value
				// can remain from an earlier call.
				errorCode = ex.HResult;
				return false;
			}
		}

		private static bool IsWithinDirectory(string baseDirectory, string targetPath)
		{
			// Both paths are normalized and stripped of trailing separators so "C:\out\" and
			// "C:\out" compare equal. The separator appended below stops a sibling such as
			// "C:\output" from matching a base of "C:\out".
			string basePath = Path.GetFullPath(baseDirectory).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
			string fullTarget = Path.GetFullPath(targetPath).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
			return string.Equals(fullTarget, basePath, StringComparison.OrdinalIgnoreCase)
				|| fullTarget.StartsWith(basePath + Path.DirectorySeparatorChar, StringComparison.OrdinalIgnoreCase);
		}

		/// <summary>
		/// Extracts the application icon from the XAP, or the default icon if the XAP has none, and returns its location
		/// </summary>
		/// <param name="xapPath">Path to XAP file</param>
		/// <returns>Path of the temporary icon file, or null on failure</returns>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public static string ExtractIconFile(string xapPath)
		{
			string tempPath = null;

			try
			{
				using (FileStream fsXap = new FileStream(xapPath, FileMode.Open, FileAccess.Read))
				{
					Stream entry = new PackageReader(fsXap).OpenEntry(DefaultAppIconFile);

					// A package without its own icon falls back to the icon embedded in this
					// assembly, so a temp file is produced for any readable package.
					if (entry == null)
					{
						entry = Assembly.GetExecutingAssembly().GetManifestResourceStream(DefaultAppIconResource);
					}

					// The temp file is not deleted here; the caller owns it and must remove it.
					tempPath = Path.GetTempFileName();
					using (FileStream fs = new FileStream(tempPath, FileMode.Create))
					{
						entry.CopyTo(fs);
					}
				}
			}
			catch(Exception ex)
			{
				
				errorCode = ex.HResult;
				tempPath = null;
			}
			return tempPath;
		}

		/// <summary>
		/// Unpacks all files of the XAP into the given directory
		/// </summary>
		/// <param name="BaseDirectory">Directory that will store XAP file</param>
		/// <param name="XapFullPath">The fully qualified path and file name of the XAP to unpack</param>
		/// <returns>true if every file of the XAP was extracted</returns>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public static bool ExtractXap(string XapFullPath, string BaseDirectory)
		{
			if (string.IsNullOrWhiteSpace((XapFullPath)) || string.IsNullOrWhiteSpace(BaseDirectory))
				return false;

			if (!File.Exists(XapFullPath))
				return false;

			try
			{
				if (Directory.Exists(BaseDirectory) == false)
					Directory.CreateDirectory(BaseDirectory);
			}
			catch (System.SystemException e)
			{
				Trace.WriteLine(string.Format("\nCould not create {0}.\n '{1}'", e.Message, BaseDirectory));
				return false;
			}

			// A package that cannot be read yields an empty list, and nothing extracted is a
			// failure; errorCode holds the cause of a read error.
			List<string> lAllFileNames = ReadXapFileList(XapFullPath);
			if (lAllFileNames.Count == 0)
				return false;

			foreach (var currentFileInXap in lAllFileNames)
			{
				// Stops at the first entry that fails, so files already written stay in
				// BaseDirectory.
				if (!ExtractFile(XapFullPath, currentFileInXap, BaseDirectory))
					return false;
			}

			return true;
	
		}

		/// <summary>
		/// Generate DMIL/NDeploys all MDIL files
		/// </summary>
		/// <param name="xapFile">location of xap file</param>
		/// <param name="app">RemoteApplication</param>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public static void GenerateNDeployMDIL(string xapFile, IRemoteApplication app)
		{
			IGenerateMDIL mdilGenerator = new MDILGeneratorFromXap(xapFile);
			// Generate MDIL
			mdilGenerator.GenerateMDILTask();
			Trace.WriteLine(string.Empty);
			// Cleanup runs whether deployment succeeds, fails or throws, so generated files are
			// always removed.
			try
			{
				// Sending metadata first
				app.UpdateInstalledFilesInfo(mdilGenerator.MSILFileList.ToArray(), mdilGenerator.XapRelativeMSILFileList.ToArray());
				// Deploying all mdil files
				int response = app.UpdateInstalledFiles(mdilGenerator.MDILFileList.ToArray(), mdilGenerator.XapRelativeMDILFileList.ToArray());

				// Any nonzero response from the device counts as failure.
				if (0 != response)
				{
					throw new InfoException(InfoData.MDILDeploymentFailure);
				}
			}
			finally
			{
				// Cleanup
				mdilGenerator.Cleanup();
			}
		}


		[MethodImpl(MethodImplOptions.NoInlining)]
		public static DeviceInfo[] GetDevices()
		{
			List<DeviceInfo> devices = new List<DeviceInfo>();
			MultiTargetingConnectivity mtc = new MultiTargetingConnectivity(CultureInfo.CurrentUICulture.LCID);

			foreach (ConnectableDevice conDevice in mtc.GetConnectableDevices(false))
			{
				devices.Add (new DeviceInfo(conDevice.Id, conDevice.Name));
			}

			return devices.ToArray();
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private static List<String> ReadXapFileList(string file)
		{
			List<string> fileList = new List<string>();
			try
			{
				using (FileStream fs = new FileStream(file, FileMode.Open, FileAccess.Read))
				{
					PackageEntry node = PackageEntry.CreateNode(fs);
					while (null != node)
					{
						fileList.Add(node.GetFilePath());
						node = PackageEntry.CreateNode(fs);
					}
				}
			}
			catch (Exception e)
			{
				errorCode = e.HResult;
			}

			return fileList;
		}

		/// <summary>
		/// Returns an object specifying the target device given a string from the user.
		/// </summary>
		/// <param name="targetedDeviceArg">Targeted device COMMANDLINEARG</param>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public static TargetedDevice GetTargetedDevice(string targetedDeviceArg)
		{
			TargetedDevice targetedDevice;
			string targetedDeviceLower;

			// The argument is lowercased before comparison, so the emulator and device keywords
			// match in any case. Anything else must parse as an integer device index.
			targetedDeviceLower = targetedDeviceArg.ToLower();

			if (targetedDeviceLower.Equals(TargetedDeviceArgEmulator))
				return new TargetedDevice(ETypeOfDevice.tdDefaultEmulator);

			if (targetedDeviceLower.Equals(TargetedDeviceArgDevice))
				return new TargetedDevice(ETypeOfDevice.tdDefaultDevice);

			try
			{
				targetedDevice = new TargetedDevice(ETypeOfDevice.tdIndexedDevice,
					int.Parse(targetedDeviceLower));
			}
			catch
			{
				// Any parse error, including overflow, becomes InvalidTargetDevice. A null
				// argument throws from ToLower above before reaching this handler.
				throw new InfoException(InfoData.InvalidTargetDevice);
			}

			return targetedDevice;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public static void InstallApplication(DeviceInfo deviceInfo, Guid appGuid, Version appVersion, string applicationGenre, string iconFile, string xapFile, bool isNative)
		{
			// Obtain the Connectable device
			ConnectableDevice conDevice = new MultiTargetingConnectivity(CultureInfo.CurrentUICulture.LCID).GetConnectableDevice(deviceInfo.GetId());
			IDevice device = conDevice.Connect();

			ISystemInfo systemInfo = device.GetSystemInfo();
			Version deviceVersion = new Version(systemInfo.OSMajor, systemInfo.OSMinor);

			// The manifest's platform version must not be newer than the device OS major.minor;
			// for example, an app built for 8.1 is refused on an 8.0 device. The connection is
			// closed before throwing.
			if (appVersion.CompareTo(deviceVersion) > 0)
			{
				device.Disconnect();
				throw new InfoException(InfoData.XapNotSupportedOnDevice);
			}

			// The result is discarded, so this call has no effect on the install beyond any
			// exception it throws, for instance when the package file cannot be opened.
			IsTargetApplicableforMDILGeneration(conDevice, deviceVersion, isNative, xapFile);

			// An installed copy is uninstalled first, so a reinstall starts clean and loses that
			// app's stored data.
			if (device.IsApplicationInstalled(appGuid))
			{
				// Application is already installed - remove it first
				device.GetApplication(appGuid).Uninstall();
			}

			IRemoteApplication app = device.InstallApplication(appGuid, appGuid, applicationGenre, iconFile,
					xapFile);

			// Launch only happens when deployment was started from the command line.
			if (XapDeployUtil.DeployViaCommandLine)
			{
				app.Launch();
			}

			device.Disconnect();
		}

		/// <summary>
		/// Determines the device support for mdil file generation
		/// </summary>
		/// <param name="connectableDevice">connectableDevice</param>
		/// <param name="deviceVersion">deviceVersion</param>
		/// <param name="isNative">isNative</param>
		/// <param name="xapFile">xapFile</param>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public static bool IsTargetApplicableforMDILGeneration(ConnectableDevice connectableDevice, Version deviceVersion, bool isNative, string xapFile)
		{

			/// Emulators and devices below the minimum version are not supported
			if (connectableDevice.IsEmulator() || deviceVersion < mediumTrustMinVersion)
			{
				Trace.WriteLine(string.Empty);
				return false;
			}

			/// Native applications are not supported
			if (isNative)
			{
				Trace.WriteLine(string.Empty);
				return false;
			}

			// A missing or unreadable package throws from here to the caller; this method does not
			// catch.
			FileStream fs = new FileStream(xapFile, FileMode.Open, FileAccess.Read);
			try
			{
				/// XAP already carries its MDIL file list
				Stream fileStream = new PackageReader(fs).OpenEntry(MDILFileListFile);
				// A package that already lists its MDIL files needs none generated. The stream is
				// closed here, and the finally block disposes it again, which is harmless for
				// FileStream.
				if (null != fileStream)
				{
					fileStream.Close();
					fs.Close();
					return false;
				}
			}
			finally
			{
				if (fs != null)
				{
					fs.Dispose();
				}
			}
			return true;
		}
	
		/// <summary>
		/// Launch the application specified by the given GUID in the passed in device
		/// It assumes the application is already installed
		/// </summary>
		/// <param name="deviceInfo">The device to launch the app on</param>
		/// <param name="appGuid">The GUID of the app to launch</param>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public static void LaunchApplication(DeviceInfo deviceInfo, Guid appGuid)
		{
			// Fetch information about specified device.
			IDevice device = new MultiTargetingConnectivity(CultureInfo.CurrentUICulture.LCID).GetConnectableDevice(deviceInfo.GetId()).Connect();
			device.GetApplication(appGuid).Launch();
			device.Disconnect();
		}

		/// <summary>
		/// Read an WMAppManifest.xml file from the xap, and returns the attribute named ProductID as a Guid
		/// </summary>
		/// <param name="xapPath">Fully qualified path for XAP file</param>
		/// <param name="xapGuid">if null, unabel to find the XAP attribute or in a malformed XML block</param>
		/// <param name="appManifestVersion">if null, unable to find the XAP attribute or in a malformed XML block</param>
		/// <param name="isNative">if false, unable to find the XAP attribute or in a malformed XML block</param>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public static void ReadWMAppManifestXaml(string xapPath, out Guid? xapGuid, out Version appManifestVersion, out bool isNative)
		{
			// Outputs start at their "not found" values, so on any failure the caller sees null,
			// null and false, with the cause in errorCode.
			xapGuid = null;
			appManifestVersion = null;
			isNative = false;
			try
			{
				using (FileStream fs = new FileStream(xapPath, FileMode.Open, FileAccess.Read))
				{
					PackageReader zip = new PackageReader(fs);

					Stream fileStream = zip.OpenEntry(Utils.XapManifestFilePath);
					try
					{
						// DTDs are ignored and no resolver is set, so a manifest cannot pull in
						// external entities or files.
						XmlReaderSettings settings = new XmlReaderSettings { DtdProcessing = DtdProcessing.Ignore, XmlResolver = null };
						XPathNavigator appManifestXPath = new XPathDocument(XmlReader.Create(fileStream, settings)).CreateNavigator();
						XPathNavigator appElement = appManifestXPath.SelectSingleNode(NativeElementPath);

						// A missing App element or an invalid ProductID throws and is caught
						// below, leaving the remaining outputs at their defaults.
						xapGuid = new Guid(appElement.GetAttribute(ProductIdAttributeName, string.Empty));
						// The runtime type is compared case-insensitively; only "Modern Native"
						// marks the app native.
						if (string.Equals(appElement.GetAttribute(RuntimeType, string.Empty), NativeApplicationType, StringComparison.OrdinalIgnoreCase))
						{
							isNative = true;
						}

						// The version is read from the document's first child, the root element,
						// which is not the App node used above.
						appManifestXPath.MoveToFirstChild();

						appManifestVersion = new Version(appManifestXPath.GetAttribute(ManifestVersionAttributeName, string.Empty));
					}
					finally
					{
						if (null != fileStream)
						{
							fileStream.Close();
						}
					}
				}
			}
			catch (Exception e)
			{
				errorCode = e.HResult;
			}
		}

		/// <summary>
		/// Uninstalls the given application from the device passed in
		/// </summary>
		/// <param name="deviceInfo">The DeviceInfo representing the device to uninstall from</param>
		/// <param name="appGuid">GUIID of the app to uninstall</param>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public static void UninstallApplication(DeviceInfo deviceInfo, Guid appGuid)
		{
			IDevice device = null;
			MultiTargetingConnectivity mtc = new MultiTargetingConnectivity(CultureInfo.CurrentUICulture.LCID);

			device = mtc.GetConnectableDevice(deviceInfo.GetId()).Connect();
			device.GetApplication(appGuid).Uninstall();
			device.Disconnect();
		}

		/// <summary>
		/// Updates an already installed application on the given device
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public static void UpdateApplication(DeviceInfo deviceInfo, Guid appGuid, string applicationGenre, string iconFile, string xapFile, bool isNative)
		{
			ConnectableDevice conDevice = new MultiTargetingConnectivity(CultureInfo.CurrentUICulture.LCID).GetConnectableDevice(deviceInfo.GetId());
			IDevice device = conDevice.Connect();
			// The app is looked up before the update; no installed check is made here.
			IRemoteApplication app = device.GetApplication(appGuid);

			ISystemInfo systemInfo = device.GetSystemInfo();
			Version deviceVersion = new Version(systemInfo.OSMajor, systemInfo.OSMinor);

			// As with install, the result is not used.
			IsTargetApplicableforMDILGeneration(conDevice, deviceVersion, isNative, xapFile);

			app.UpdateApplication(applicationGenre, iconFile, xapFile);
			device.Disconnect();
		}

		/// <summary>
		/// Gets all the installed application guid for a given device.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public static string GetInstallsApplications(DeviceInfo deviceInfo)
		{
			ConnectableDevice conDevice = new MultiTargetingConnectivity(CultureInfo.CurrentUICulture.LCID).GetConnectableDevice(deviceInfo.GetId());
			IDevice device = conDevice.Connect();

			Collection<IRemoteApplication> installedApplications = device.GetInstalledApplications();
			List<string> productIds = new List<string>();
			string result = string.Empty;

			foreach (IRemoteApplication product in installedApplications)
			{	
				productIds.Add(product.ProductID.ToString());
			}

			// With no installed apps the result stays empty rather than being a string produced by
			// ListToString.
			if (productIds != null && (productIds.Count > 0))
			{
				result = ListToString<string>(productIds);
			}

			device.Disconnect();

			return result;
		}

		//Converts a list into comma separated string
		public static string ListToString<T>(List<T> list)
		{
			// For example, a list with 1, 2 and 3 gives "1,2,3".
			return ListToString<T>(list, ",");
		}

		//Converts a list into string with client defined separator
		public static string ListToString<T>(List<T> list, string separator)
		{
			if (list == null)
				return string.Empty;

			StringBuilder resultBuilder = new StringBuilder();
			bool bFirstItem = true;
			// The separator is written only between items: an empty list gives an empty string and
			// one item has no separator. A null item throws on ToString.
			foreach (T item in list)
			{
				if (bFirstItem)
					bFirstItem = false;
				else
					resultBuilder.Append(separator);

				resultBuilder.Append(item.ToString());
			}

			return resultBuilder.ToString();
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public static IRemoteApplication GetApplication(DeviceInfo deviceInfo, Guid appGuid)
		{
			IDevice device = new MultiTargetingConnectivity(CultureInfo.CurrentUICulture.LCID).GetConnectableDevice(deviceInfo.GetId()).Connect();
			// The application object is returned after the device is disconnected, so calls on it
			// may need a new connection.
			IRemoteApplication app = device.GetApplication(appGuid);
			device.GetSystemInfo();
			device.Disconnect();

			return app;
  		}
	}
}
