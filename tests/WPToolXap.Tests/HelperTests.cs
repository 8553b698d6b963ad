/*
 * Checks three helpers. AESEncrypt.Decrypt is checked against text encrypted here with a 16-byte
 * key, to show how it fits a longer or shorter password to that length. InfoException.ToEnum is
 * checked for mapping names and messages back to InfoData, with OtherError as the fallback.
 * LogHelper.Write is checked for writing lines and exception reports into a folder named by the
 * current date and hour under Log.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using Microsoft.Phone.Tools;
using WPHelper;
using Xunit;

namespace WPToolXap.Tests
{
    public class HelperTests : TestFolder
    {
        /// <summary>
        /// Uses the Aes defaults, which are CBC with PKCS7 padding, and the UTF-8 bytes of the IV
        /// string. It returns Base64, the form that Decrypt takes.
        /// </summary>
        private static string Encrypt(string text, byte[] key, string iv)
        {
            using (Aes aes = Aes.Create())
            {
                aes.Key = key;
                aes.IV = Encoding.UTF8.GetBytes(iv);
                byte[] plain = Encoding.UTF8.GetBytes(text);
                return Convert.ToBase64String(aes.CreateEncryptor().TransformFinalBlock(plain, 0, plain.Length));
            }
        }

        [Fact]
        public void DecryptCutsOrPadsThePasswordTo16Bytes()
        {
            byte[] longKey = Encoding.UTF8.GetBytes("0123456789abcdef");
            // "key" followed by 13 zero bytes, which is the key Decrypt is expected to derive from
            // the short password "key".
            byte[] shortKey = new byte[16];
            Encoding.UTF8.GetBytes("key").CopyTo(shortKey, 0);

            // The 21-character password must be cut to its first 16 bytes, which are the key used
            // to encrypt.
            Assert.Equal("secret text", AESEncrypt.Decrypt(Encrypt("secret text", longKey, ConfigData.AESKEYIV), "0123456789abcdefEXTRA", ConfigData.AESKEYIV));
            Assert.Equal("ok", AESEncrypt.Decrypt(Encrypt("ok", shortKey, ConfigData.AESKEYIV), "key", ConfigData.AESKEYIV));
        }

        [Fact]
        public void ToEnumMapsNamesAndExceptionMessages()
        {
            Assert.Equal(InfoData.PidError, InfoException.ToEnum("PidError"));
            Assert.Equal(InfoData.XapNotSupportedOnDevice, InfoException.ToEnum(new InfoException(InfoData.XapNotSupportedOnDevice).Message));
            // An unknown name and null both map to OtherError rather than throwing.
            Assert.Equal(InfoData.OtherError, InfoException.ToEnum("no such code"));
            Assert.Equal(InfoData.OtherError, InfoException.ToEnum(null));
        }

        [Fact]
        public void WriteLogsLinesAndExceptionsInTheDatedFolder()
        {
            string appDir = LogHelper.AppDir;
            // AppDir is static, so it is redirected to the test folder here and restored in the
            // finally block for the other tests.
            LogHelper.AppDir = this.Folder + Path.DirectorySeparatorChar;
            try
            {
                LogHelper.Write("a log line");
                LogHelper.Write(new InvalidOperationException("it broke"), "Title");
            }
            finally
            {
                LogHelper.AppDir = appDir;
            }

            DateTime now = DateTime.Now;
            // The expected folder is Log, then the date as yyyyMMdd, then the hour without zero
            // padding. The file names carry the same date.
            string dir = Path.Combine(this.Folder, "Log", now.ToString("yyyyMMdd"), now.Hour.ToString());
            Assert.Contains(":a log line", File.ReadAllText(Path.Combine(dir, "Log_" + now.ToString("yyyyMMdd") + ".txt")));
            string report = File.ReadAllText(Path.Combine(dir, "Exception_" + now.ToString("yyyyMMdd") + ".txt"));
            Assert.Contains("Title:", report);
            Assert.Contains("it broke", report);
        }
    }
}
