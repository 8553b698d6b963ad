/*
 * Holds shared string constants: a process name plus key and IV strings.
 */
namespace Microsoft.Phone.Tools
{
    public static class ConfigData
    {
        public const string PROCESSNAME = "WPTOOL";
        public const string AESKEYPWD = "AES_KEY_PLACEHOLDER";
        public const string AESKEYIV = "IV_PLACEHOLDER_X";
    }
}
