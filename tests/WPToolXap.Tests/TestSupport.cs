using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Text;
using Microsoft.SmartDevice.MultiTargeting.Connectivity;
using Xunit;

// The phone stand-in's folder is a process-wide environment variable.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace WPToolXap.Tests
{
    /// <summary>
    /// A temporary folder per test, which is also the phone stand-in's folder; its devices are
    /// listed by the test.
    /// </summary>
    public abstract class TestFolder : IDisposable
    {
        protected readonly string Folder = Path.Combine(Path.GetTempPath(), "wptoolxap-" + Guid.NewGuid().ToString("N"));

        protected TestFolder()
        {
            Directory.CreateDirectory(this.Folder);
            Environment.SetEnvironmentVariable(MultiTargetingConnectivity.FolderVariable, this.Folder);
        }

        public void Dispose()
        {
            Environment.SetEnvironmentVariable(MultiTargetingConnectivity.FolderVariable, null);
            Directory.Delete(this.Folder, true);
        }

        /// <summary>Lines such as "phone,My Phone,device,8.0".</summary>
        protected void ListDevices(params string[] lines)
        {
            File.WriteAllLines(Path.Combine(this.Folder, MultiTargetingConnectivity.DeviceListFile), lines);
        }

        protected string AppFolder(string deviceId, Guid productId)
        {
            return Path.Combine(this.Folder, deviceId, productId.ToString());
        }

        protected string Launches(string deviceId)
        {
            string file = Path.Combine(this.Folder, deviceId, "launches.txt");
            return File.Exists(file) ? File.ReadAllText(file) : string.Empty;
        }

        protected string Xap(string name, Guid productId, string platformVersion = "8.0", string runtimeType = "Silverlight")
        {
            string manifest = "<Deployment xmlns=\"http://schemas.microsoft.com/windowsphone/2012/deployment\" AppPlatformVersion=\""
                + platformVersion + "\"><App xmlns=\"\" ProductID=\"{" + productId + "}\" RuntimeType=\"" + runtimeType + "\" /></Deployment>";
            return this.Zip(name, new Dictionary<string, byte[]> { { "WMAppManifest.xml", Encoding.UTF8.GetBytes(manifest) } });
        }

        /// <summary>Entries with a null value are folders; the others are deflated.</summary>
        protected string Zip(string name, IDictionary<string, byte[]> entries)
        {
            string path = Path.Combine(this.Folder, name);
            using (ZipArchive zip = new ZipArchive(File.Create(path), ZipArchiveMode.Create))
            {
                foreach (KeyValuePair<string, byte[]> entry in entries)
                {
                    using (Stream stream = zip.CreateEntry(entry.Key).Open())
                    {
                        if (entry.Value != null)
                        {
                            stream.Write(entry.Value, 0, entry.Value.Length);
                        }
                    }
                }
            }
            return path;
        }

        /// <summary>
        /// A ZIP of one stored entry, written here since System.IO.Compression under Mono deflates
        /// every entry with content.
        /// </summary>
        protected string StoredZip(string name, string entryName, byte[] data)
        {
            string path = Path.Combine(this.Folder, name);
            byte[] nameBytes = Encoding.UTF8.GetBytes(entryName);
            uint crc = 0xFFFFFFFF;
            foreach (byte b in data)
            {
                crc ^= b;
                for (int bit = 0; bit < 8; bit++)
                {
                    crc = (crc >> 1) ^ (0xEDB88320u & (uint)-(int)(crc & 1));
                }
            }
            using (BinaryWriter writer = new BinaryWriter(File.Create(path)))
            {
                // Local file header: version, flags, method 0 (stored), time and date, CRC, sizes, name and extra lengths.
                writer.Write(0x04034b50u);
                Shorts(writer, 20, 0, 0, 0, 0);
                writer.Write(~crc);
                writer.Write(data.Length);
                writer.Write(data.Length);
                Shorts(writer, nameBytes.Length, 0);
                writer.Write(nameBytes);
                writer.Write(data);
                long centralDirectory = writer.BaseStream.Position;
                // Central directory header: the same fields, then comment length, disk, attributes and the local header's offset.
                writer.Write(0x02014b50u);
                Shorts(writer, 20, 20, 0, 0, 0, 0);
                writer.Write(~crc);
                writer.Write(data.Length);
                writer.Write(data.Length);
                Shorts(writer, nameBytes.Length, 0, 0, 0, 0);
                writer.Write(0u);
                writer.Write(0u);
                writer.Write(nameBytes);
                long end = writer.BaseStream.Position;
                // End of central directory: disk numbers, entry counts, directory size and offset, comment length.
                writer.Write(0x06054b50u);
                Shorts(writer, 0, 0, 1, 1);
                writer.Write((uint)(end - centralDirectory));
                writer.Write((uint)centralDirectory);
                Shorts(writer, 0);
            }
            return path;
        }

        private static void Shorts(BinaryWriter writer, params int[] values)
        {
            foreach (int value in values)
            {
                writer.Write((ushort)value);
            }
        }

        protected string TextFile(string name, string text)
        {
            string path = Path.Combine(this.Folder, name);
            File.WriteAllText(path, text);
            return path;
        }
    }
}
