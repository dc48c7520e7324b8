namespace FIX.Zendano
{
    public static class ErrorUtils
    {
        /// <summary>
        /// One line for the log: what went wrong, then the detail in brackets.
        /// </summary>
        public static string CreateMessage(string description, string detail)
        {
            return $"{description} [{detail}]";
        }
    }
}
