using System;

namespace Microsoft.Phone.Tools
{
    public class InfoException : Exception
    {
        /// <summary>
        /// The message is the code's name, which ToEnum maps back.
        /// </summary>
        public InfoException(InfoData data) : base(data.ToString())
        {
        }

        /// <summary>
        /// Maps an error name to its InfoData value; any name that does not parse, including null
        /// or empty, yields OtherError.
        /// </summary>
        public static InfoData ToEnum(string val)
        {
            InfoData t;
            if (Enum.TryParse(val, out t))
            {
                return t;
            }
            else
            {
                return InfoData.OtherError;
            }
        }
    }
}
