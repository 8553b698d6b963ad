namespace WPHelper
{
    public static class Constants
    {
        /// <summary>
        /// The log folder under the application's folder.
        /// </summary>
        public const string LOGPATH = @"Log\";
    }
}
