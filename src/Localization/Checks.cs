namespace Localization
{
    /// <summary>
    /// Stand-in: the table of hidden strings that the original build looks up by id is not part of
    /// this source, so every id reads as an empty string.
    /// </summary>
    internal static class Checks
    {
        internal static string GetString(int id)
        {
            return string.Empty;
        }
    }
}
