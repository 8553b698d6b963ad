using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using Microsoft.Phone.Tools;
using Xunit;

namespace WPToolXap.Tests
{
    public class XapDeployUtilTests : TestFolder
    {
        /// <summary>
        /// xUnit builds a new instance for each test, so each test gets its own product ID.
        /// </summary>
        private readonly Guid productId = Guid.NewGuid();

        public XapDeployUtilTests()
        {
            // Fields are device ID, name, kind and version; the emulator is index 0 and the phone
            // index 1.
            this.ListDevices("emu,Emulator 8.0,emulator,8.0", "phone,Test Phone,device,8.0");
        }

        private static string[] Run(EXapDeployCmd cmd, string arg, string target)
        {
            string[] result;
            // A null target passes no device, which the enumerate command needs.
            XapDeployUtil.DoXapDeployCommand(cmd, arg, target == null ? null : Utils.GetTargetedDevice(target), out result);
            return result;
        }

        private static InfoData Fails(EXapDeployCmd cmd, string arg, string target)
        {
            return InfoException.ToEnum(Assert.Throws<InfoException>(() => Run(cmd, arg, target)).Message);
        }

        [Fact]
        public void EnumerateDevicesListsNamesInOrder()
        {
            // Names come back in the order of the device list file.
            Assert.Equal(new[] { "Emulator 8.0", "Test Phone" }, Run(EXapDeployCmd.cmdEnumerateDevices, null, null));
        }

        [Fact]
        public void InstallLaunchOnTheDeviceThenUpdateLaunchUninstallByIndex()
        {
            string xap = this.Xap("app.xap", this.productId);

            // "DE" must pick the phone entry and leave the emulator untouched.
            Run(EXapDeployCmd.cmdInstallLaunch, xap, "DE");
            Assert.True(File.Exists(Path.Combine(this.AppFolder("phone", this.productId), "package.xap")));
            Assert.False(Directory.Exists(this.AppFolder("emu", this.productId)));
            // Each launch appends the product ID and a newline.
            Assert.Equal(this.productId + Environment.NewLine, this.Launches("phone"));

            // This manifest has no namespace and no braces around the ID, and it must still be
            // accepted.
            string manifest = "<Deployment AppPlatformVersion=\"8.0\"><App ProductID=\"" + this.productId + "\" /></Deployment>";
            string update = this.Zip("update.xap", new Dictionary<string, byte[]>
            {
                { "WMAppManifest.xml", Encoding.UTF8.GetBytes(manifest) },
                { "ApplicationIcon.png", new byte[] { 1, 2, 3 } }
            });
            // "1" is the zero-based index of the phone, the second listed device.
            Run(EXapDeployCmd.cmdUpdate, update, "1");
            Assert.Equal(File.ReadAllBytes(update), File.ReadAllBytes(Path.Combine(this.AppFolder("phone", this.productId), "package.xap")));
            Assert.Equal(new byte[] { 1, 2, 3 }, File.ReadAllBytes(Path.Combine(this.AppFolder("phone", this.productId), "icon.png")));

            Run(EXapDeployCmd.cmdLaunch, this.productId.ToString(), "1");
            // Two lines are expected: one from the install-launch and one from this launch.
            Assert.Equal(2, this.Launches("phone").Split(new[] { Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries).Length);

            Run(EXapDeployCmd.cmdUninstall, this.productId.ToString(), "1");
            Assert.False(Directory.Exists(this.AppFolder("phone", this.productId)));
        }

        [Fact]
        public void InstallOnTheEmulator()
        {
            // "xd" selects the emulator entry.
            Run(EXapDeployCmd.cmdInstallLaunch, this.Xap("app.xap", this.productId), "xd");

            Assert.True(Directory.Exists(this.AppFolder("emu", this.productId)));
        }

        [Fact]
        public void ErrorCodesForBadInput()
        {
            string xap = this.Xap("app.xap", this.productId);

            // With two devices, index 2 is out of range; a device ID such as "phone" is not a
            // valid target string.
            Assert.Equal(InfoData.InvalidTargetDeviceIndex, Fails(EXapDeployCmd.cmdInstallLaunch, xap, "2"));
            Assert.Equal(InfoData.InvalidTargetDevice, Fails(EXapDeployCmd.cmdInstallLaunch, xap, "phone"));
            Assert.Equal(InfoData.SpecifiedXapFileNotFound, Fails(EXapDeployCmd.cmdInstallLaunch, xap + ".missing", "de"));
            Assert.Equal(InfoData.XapFileIsInvalid, Fails(EXapDeployCmd.cmdUpdate, this.TextFile("bad.xap", "not a package"), "de"));
            // An 8.1 package is refused on the 8.0 device.
            Assert.Equal(InfoData.XapNotSupportedOnDevice, Fails(EXapDeployCmd.cmdInstallLaunch, this.Xap("new.xap", this.productId, "8.1"), "de"));

            // With only the phone listed, "xd" has no emulator to match, and with only the
            // emulator listed, "de" has no device to match.
            this.ListDevices("phone,Test Phone,device,8.0");
            Assert.Equal(InfoData.InvalidTargetDevice, Fails(EXapDeployCmd.cmdInstallLaunch, xap, "xd"));
            this.ListDevices("emu,Emulator 8.0,emulator,8.0");
            Assert.Equal(InfoData.InvalidTargetDevice, Fails(EXapDeployCmd.cmdInstallLaunch, xap, "de"));
        }
    }
}
