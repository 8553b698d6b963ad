// Stand-in for the phone SDK's multi-targeting connectivity layer (no registry serves it). It
// drives no phone or emulator: the devices are listed in devices.txt in the folder that the
// environment variable SMARTDEVICE_STUB_DIR names (unset: SmartDeviceStub under the user's local
// application data), one a line as "id,name,emulator|device,OS version", for example
// "phone1,My Phone,device,8.0". Each device keeps its state in the subfolder named by its id.
using System;
using System.Collections.Generic;
using System.IO;
using Microsoft.SmartDevice.Connectivity;
using Microsoft.SmartDevice.Connectivity.Interface;

namespace Microsoft.SmartDevice.MultiTargeting.Connectivity
{
    public class MultiTargetingConnectivity
    {
        public const string FolderVariable = "SMARTDEVICE_STUB_DIR";
        public const string DeviceListFile = "devices.txt";

        private readonly List<ConnectableDevice> devices = new List<ConnectableDevice>();

        public MultiTargetingConnectivity(int localeId)
        {
            string root = Environment.GetEnvironmentVariable(FolderVariable);
            if (string.IsNullOrEmpty(root))
            {
                root = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "SmartDeviceStub");
            }
            string listFile = Path.Combine(root, DeviceListFile);
            if (!File.Exists(listFile))
            {
                return;
            }
            foreach (string line in File.ReadAllLines(listFile))
            {
                if (line.Trim().Length == 0)
                {
                    continue;
                }
                string[] fields = line.Split(',');
                string id = fields[0].Trim();
                this.devices.Add(new ConnectableDevice(id, fields[1].Trim(), fields[2].Trim() == "emulator",
                    Version.Parse(fields[3].Trim()), Path.Combine(root, id)));
            }
        }

        public List<ConnectableDevice> GetConnectableDevices(bool includeHidden)
        {
            return new List<ConnectableDevice>(this.devices);
        }

        public ConnectableDevice GetConnectableDevice(string id)
        {
            ConnectableDevice device = this.devices.Find(d => d.Id == id);
            if (device == null)
            {
                throw new ArgumentException("No device is listed with the id " + id);
            }
            return device;
        }

        public string GetDefaultDeviceId()
        {
            return this.devices.Count > 0 ? this.devices[0].Id : null;
        }
    }

    public class ConnectableDevice
    {
        private readonly bool isEmulator;
        private readonly Version osVersion;
        private readonly string folder;

        internal ConnectableDevice(string id, string name, bool isEmulator, Version osVersion, string folder)
        {
            this.Id = id;
            this.Name = name;
            this.isEmulator = isEmulator;
            this.osVersion = osVersion;
            this.folder = folder;
        }

        public string Id { get; private set; }

        public string Name { get; private set; }

        public bool IsEmulator()
        {
            return this.isEmulator;
        }

        public IDevice Connect()
        {
            Directory.CreateDirectory(this.folder);
            return new RemoteDevice(this.folder, this.osVersion);
        }
    }
}
