namespace Support
{
    /// <summary>
    /// Texts stored at an offset of the embedded resource table; the table is not part of this
    /// code base, so every text is empty.
    /// </summary>
    internal static class EmbeddedData
    {
        internal static string cp(int offset)
        {
            return string.Empty;
        }
    }
}
