/*
 * Checks the package helpers in Utils against small packages built in the per-test temporary
 * folder: extracting stored, deflated and folder entries, reading the product ID, platform version
 * and native flag from the manifest, and picking an icon file. Each test builds its input files
 * first, then calls a helper and compares the written bytes or the out values.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using Microsoft.Phone.Tools;
using Xunit;

namespace WPToolXap.Tests
{
    public class PackageTests : TestFolder
    {
        [Fact]
        public void ExtractXapUnpacksStoredDeflatedAndFolderEntries()
        {
            byte[] stored = Encoding.UTF8.GetBytes("stored bytes");
            // A fixed seed makes the content repeatable, and zeroing the first 2500 bytes gives
            // the deflated entry a compressible half.
            byte[] deflated = new byte[5000];
            new Random(1).NextBytes(deflated);
            Array.Clear(deflated, 0, 2500);
            // StoredZip writes a method 0 entry, which covers the uncompressed path that Zip
            // cannot produce.
            string storedXap = this.StoredZip("stored.xap", "Readme.txt", stored);
            string deflatedXap = this.Zip("deflated.xap", new Dictionary<string, byte[]>
            {
                { "Assets/", null },
                { "Assets/Tile.png", deflated }
            });
            string output = Path.Combine(this.Folder, "out");

            // Both packages go into the same output folder, so it should end up holding Readme.txt
            // and Assets.
            Assert.True(Utils.ExtractXap(storedXap, output));
            Assert.True(Utils.ExtractXap(deflatedXap, output));

            Assert.Equal(stored, File.ReadAllBytes(Path.Combine(output, "Readme.txt")));
            Assert.Equal(deflated, File.ReadAllBytes(Path.Combine(output, "Assets", "Tile.png")));
            // Exactly one subfolder is expected, so the "Assets/" folder entry and the file inside
            // it must map to the same directory.
            Assert.Equal(new[] { Path.Combine(output, "Assets") }, Directory.GetDirectories(output));
            // A missing package gives false rather than an exception.
            Assert.False(Utils.ExtractXap(Path.Combine(this.Folder, "missing.xap"), output));
        }

        [Fact]
        public void ReadWMAppManifestXamlReadsIdVersionAndRuntime()
        {
            Guid id = Guid.NewGuid();
            Guid? productId;
            Version version;
            bool isNative;

            // The test expects RuntimeType "Modern Native" to set isNative.
            Utils.ReadWMAppManifestXaml(this.Xap("native.xap", id, "8.1", "Modern Native"), out productId, out version, out isNative);
            Assert.Equal(id, productId);
            Assert.Equal(new Version(8, 1), version);
            Assert.True(isNative);

            // A file that is not a ZIP gives a null product ID and version; isNative is not
            // checked here.
            Utils.ReadWMAppManifestXaml(this.TextFile("notzip.xap", "not a package"), out productId, out version, out isNative);
            Assert.Null(productId);
            Assert.Null(version);
        }

        [Fact]
        public void ExtractIconFileTakesThePackageIconElseTheDefault()
        {
            // This package has an icon entry but no manifest.
            string withIcon = this.Zip("icon.xap", new Dictionary<string, byte[]> { { "ApplicationIcon.png", new byte[] { 7, 8 } } });

            string icon = Utils.ExtractIconFile(withIcon);
            // With no icon entry, the returned file must start with the PNG signature.
            string defaultIcon = Utils.ExtractIconFile(this.Xap("app.xap", Guid.NewGuid()));

            Assert.Equal(new byte[] { 7, 8 }, File.ReadAllBytes(icon));
            Assert.Equal(new byte[] { 0x89, (byte)'P', (byte)'N', (byte)'G' }, new ArraySegment<byte>(File.ReadAllBytes(defaultIcon), 0, 4));
            File.Delete(icon);
            File.Delete(defaultIcon);
        }
    }
}
