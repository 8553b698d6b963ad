/*
 * Decrypts Base64 ciphertext with 128-bit AES in CBC mode with PKCS7 padding and returns the UTF-8
 * plaintext; the key comes from the password and the IV from the iv string's UTF-8 bytes.
 */
using System;
using System.Text;
using System.Security.Cryptography;

namespace Microsoft.Phone.Tools
{
    public class AESEncrypt
    {
        public static string Decrypt(string text, string password, string iv)
        {
            RijndaelManaged aes = new RijndaelManaged();
            aes.KeySize = 128;
            aes.BlockSize = 128;
            byte[] encrypted = Convert.FromBase64String(text);
            byte[] keyValue = Encoding.UTF8.GetBytes(password);
            // Shorter passwords leave trailing zero bytes; longer ones are cut to their first 16
            // bytes.
            byte[] keyArray = new byte[16];
            int keyLength = keyValue.Length;

            if (keyLength > keyArray.Length)
            {
                keyLength = keyArray.Length;
            }
            Array.Copy(keyValue, keyArray, keyLength);

            byte[] ivValue = Encoding.UTF8.GetBytes(iv);

            aes.Key = keyArray;
            // The iv string must encode to exactly 16 UTF-8 bytes to match the 128-bit block size.
            aes.IV = ivValue;
            // 默认值Mode为CBC，其实"CBC"是多余，所以删掉也可以
            aes.Mode = CipherMode.CBC;
            // 填充方式，不够16位是怎么填充的
            aes.Padding = PaddingMode.PKCS7;

            // 开始解密
            var decryptor = aes.CreateDecryptor();
            byte[] decryptBytes = decryptor.TransformFinalBlock(encrypted, 0, encrypted.Length);
            return Encoding.UTF8.GetString(decryptBytes);
        }
    }
}
