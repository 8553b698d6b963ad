/*
 * Appends timestamped text to per-hour log files under the application's base directory: one
 * overload records an exception's message, source and stack trace, the other a plain line. Both
 * build the same dated folder path, create it when absent, and swallow every I/O failure so
 * logging never throws.
 */
using System;
using System.IO;

namespace WPHelper
{
    public class LogHelper
    {
        /// <summary>
        /// Set by the static constructor before any Write runs; reassigning it redirects later
        /// entries.
        /// </summary>
        public static string AppDir;

        public static void Write(Exception ex, params string[] message)
        {
            // Path is dated folder then hour without zero padding, e.g. 20240105\9\; AppDir from
            // BaseDirectory already ends in a separator. The clock is read once, so folder, file
            // and stamp agree.
            DateTime now = DateTime.Now;
            string dir = AppDir + WPHelper.Constants.LOGPATH + now.ToString("yyyyMMdd") + "\\" + now.Hour + "\\";
            string file = "Exception_" + now.ToString("yyyyMMdd") + ".txt";

            try
            {
                // Creation errors are ignored; if the folder is still missing, AppendAllText fails
                // and the outer catch drops the entry.
                try
                {
                    if (!Directory.Exists(dir))
                        Directory.CreateDirectory(dir);
                }
                catch
                {
                }

                string title = "";

                // Only the first extra argument becomes the heading; with none, the title stays
                // empty.
                if (message.Length > 0)
                    title = message[0];

                // The heading line reads like "Save:07:42=========".
                File.AppendAllText(dir + file, "\r\n" + title + ":" + now.ToString("mm:ss") + "=========\r\n" + ex.Message + "\r\n" + ex.Source + "\r\n" + ex.StackTrace + "\r\n");
            }
            catch
            {
            }
        }

        public static void Write(string message)
        {
            DateTime now = DateTime.Now;
            string dir = AppDir + WPHelper.Constants.LOGPATH + now.ToString("yyyyMMdd") + "\\" + now.Hour + "\\";
            string file = "Log_" + now.ToString("yyyyMMdd") + ".txt";

            try
            {
                try
                {
                    if (!Directory.Exists(dir))
                        Directory.CreateDirectory(dir);
                }
                catch
                {
                }
                File.AppendAllText(dir + file, "\r\n" + now.ToString("mm:ss") + ":" + message + "\r\n");

            }
            catch
            {
            }
        }


        static LogHelper()
        {
            AppDir = AppDomain.CurrentDomain.BaseDirectory;
        }


    }
}
