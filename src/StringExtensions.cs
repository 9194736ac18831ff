namespace Medium
{
    public static class StringExtensions
    {
        /// <summary>
        /// The entry of the database's string table for the text.
        /// </summary>
        public static string GetString(this string text)
        {
            return Database.strings.Get(text);
        }
    }
}
