/*
 * Tests Deploy against the connectivity stub, whose state lives in folders on disk. Each test
 * lists two devices and installs a package that Xap builds with the test's product id. It then
 * checks the returned codes or strings and the files the stub keeps under the phone's app folder.
 * The strings are compared exactly, so the differing spacing of the success and failure texts is
 * part of what the tests pin down.
 */
using System;
using System.IO;
using Xunit;

namespace WPToolXap.Tests
{
    public class DeployTests : TestFolder
    {
        /// <summary>
        /// xUnit creates a new instance for each test, so each test gets a fresh product id.
        /// </summary>
        private readonly Guid productId = Guid.NewGuid();
        private readonly Deploy deploy = new Deploy();

        public DeployTests()
        {
            // Devices are listed in the stub's "id,name,kind,OS version" line format. The first
            // test shows that a deploy lands on "phone", the first line, and leaves "emu"
            // untouched.
            this.ListDevices("phone,My Phone,device,8.0", "emu,Emulator,emulator,8.0");
        }

        private string Installed()
        {
            // Installed asserts that the deploy succeeded and returns the id in the string form
            // that the other Deploy methods take.
            Assert.Equal(10000, this.deploy.DeployXap(this.Xap("app.xap", this.productId)));
            return this.productId.ToString();
        }

        private string Store(string path)
        {
            // Store maps a path relative to the store onto the IsolatedStore folder that the stub
            // keeps inside the app's folder on "phone".
            return Path.Combine(this.AppFolder("phone", this.productId), "IsolatedStore", path);
        }

        [Fact]
        public void DeployXapInstallsOnTheFirstDevice()
        {
            string xap = this.Xap("app.xap", this.productId);

            Assert.Equal(10000, this.deploy.DeployXap(xap));

            Assert.Equal(File.ReadAllBytes(xap), File.ReadAllBytes(Path.Combine(this.AppFolder("phone", this.productId), "package.xap")));
            Assert.True(File.Exists(Path.Combine(this.AppFolder("phone", this.productId), "icon.png")));
            Assert.False(Directory.Exists(this.AppFolder("emu", this.productId)));
        }

        [Fact]
        public void DeployXapCodes()
        {
            // A package path that does not exist gives 10001, and a file that is not a ZIP gives
            // 10002.
            Assert.Equal(10001, this.deploy.DeployXap(Path.Combine(this.Folder, "missing.xap")));
            Assert.Equal(10002, this.deploy.DeployXap(this.TextFile("notzip.xap", "not a package")));
            // Listing no devices leaves the stub empty, so even a valid package then gives 99999.
            this.ListDevices();
            Assert.Equal(99999, this.deploy.DeployXap(this.Xap("app.xap", this.productId)));
        }

        [Fact]
        public void UninstallXapRemovesTheApp()
        {
            string pid = this.Installed();

            Assert.Equal(10000, this.deploy.UninstallXap(pid));

            Assert.False(Directory.Exists(this.AppFolder("phone", this.productId)));
            // Uninstalling the same id a second time gives 99999, and an id that is not a GUID
            // gives 11001.
            Assert.Equal(99999, this.deploy.UninstallXap(pid));
            Assert.Equal(11001, this.deploy.UninstallXap("not-a-guid"));
        }

        [Fact]
        public void GetInstallsApplicationsListsProductIds()
        {
            // The stub sorts app folders by ordinal name, and this all-zero-prefixed id sorts
            // ahead of a random one. That is why it comes first below even though it is deployed
            // first only by chance of order.
            Guid other = new Guid("00000000-0000-0000-0000-000000000001");
            // With no app installed, the result is an empty string rather than a code.
            Assert.Equal(string.Empty, this.deploy.GetInstallsApplications());
            this.deploy.DeployXap(this.Xap("other.xap", other));
            string pid = this.Installed();

            Assert.Equal(other + "," + pid, this.deploy.GetInstallsApplications());
        }

        [Fact]
        public void GetXapProductIDReadsTheManifest()
        {
            Assert.Equal(this.productId.ToString(), this.deploy.GetXapProductID(this.Xap("app.xap", this.productId)));
            Assert.Equal("10001", this.deploy.GetXapProductID(Path.Combine(this.Folder, "missing.xap")));
            Assert.Equal("10002", this.deploy.GetXapProductID(this.TextFile("notzip.xap", "not a package")));
        }

        [Fact]
        public void GetFilesListsAFolderAsJson()
        {
            string pid = this.Installed();
            // The Shared folder already exists because the stub creates it empty on install.
            File.WriteAllText(this.Store(@"Shared/notes.txt"), "hello");

            // A single backslash names the store root.
            string root = this.deploy.GetFiles(pid, @"\");
            string shared = this.deploy.GetFiles(pid, "Shared");

            Assert.Contains("\"Name\":\"Shared\",\"IsDirectory\":true", root);
            Assert.Contains("\"Length\":5", shared);
            // The stub's FullName is \Shared\notes.txt. Each backslash is escaped once in the JSON
            // and once more in the C# literal. Length 5 is the byte count of "hello".
            Assert.Contains("\"FullName\":\"\\\\Shared\\\\notes.txt\"", shared);
            Assert.Contains("\"Name\":\"notes.txt\",\"IsDirectory\":false", shared);
            // A folder that does not exist gives an empty string, not a failure text.
            Assert.Equal(string.Empty, this.deploy.GetFiles(pid, "Missing"));
        }

        [Fact]
        public void CreateDirectoryAtTheRootAndInAFolder()
        {
            string pid = this.Installed();
            // Removing Shared leaves the store root empty before the folders are created.
            Directory.Delete(this.Store("Shared"));

            Assert.Equal("{ Status: 'Success' }", this.deploy.CreateDirectory(pid, "", "Data"));
            Assert.Equal("{ Status: 'Success' }", this.deploy.CreateDirectory(pid, "Data", "Inner"));
            // The parent may be a nested path written with a forward slash.
            Assert.Equal("{ Status: 'Success' }", this.deploy.CreateDirectory(pid, "Data/Inner", "Deep"));

            Assert.True(Directory.Exists(this.Store("Data/Inner/Deep")));
            // A parent that does not exist gives this failure text, including its trailing spaces.
            Assert.Equal("{ Status: 'Failed'}  ", this.deploy.CreateDirectory(pid, "Missing", "X"));
        }

        [Fact]
        public void UploadFileIntoATopLevelFolderAndTheRoot()
        {
            string pid = this.Installed();
            string file = this.TextFile("notes.txt", "hello");
            Directory.Delete(this.Store("Shared"));

            // An empty folder name uploads the file to the store root.
            Assert.Equal("{ Status: 'Success' }", this.deploy.UploadFile(pid, file, ""));
            Directory.CreateDirectory(this.Store("Shared"));
            Assert.Equal("{ Status: 'Success' }", this.deploy.UploadFile(pid, file, "Shared"));

            Assert.Equal("hello", File.ReadAllText(this.Store("Shared/notes.txt")));
            Assert.Equal("hello", File.ReadAllText(this.Store("notes.txt")));
        }

        [Fact]
        public void DeleteFileDeletesAFileOrAFolder()
        {
            string pid = this.Installed();
            File.WriteAllText(this.Store("Shared/notes.txt"), "hello");

            // The path uses backslashes. The false flag deletes a file.
            Assert.Equal("{ Status: 'Success' }", this.deploy.DeleteFile(pid, @"Shared\notes.txt", false));
            Assert.False(File.Exists(this.Store("Shared/notes.txt")));
            // A second delete of the same file fails, with spacing that differs from the failure
            // text of CreateDirectory.
            Assert.Equal("{ Status:'Failed' }", this.deploy.DeleteFile(pid, @"Shared\notes.txt", false));

            // The true flag deletes a folder, here together with the file it no longer holds.
            Assert.Equal("{ Status: 'Success' }", this.deploy.DeleteFile(pid, "Shared", true));
            Assert.False(Directory.Exists(this.Store("Shared")));
        }

        [Fact]
        public void IsInstalledApplication()
        {
            Assert.False(this.deploy.IsInstalledApplication(this.productId.ToString()));
            string pid = this.Installed();

            Assert.True(this.deploy.IsInstalledApplication(pid));
            // An id that is not a GUID gives false rather than throwing.
            Assert.False(this.deploy.IsInstalledApplication("not-a-guid"));
        }
    }
}
