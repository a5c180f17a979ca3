namespace Utilities
{
    using System;

    public static class Logger
    {
        /// <summary>
        /// Writes the message as one line to the console.
        /// </summary>
        public static void WriteLine(string strMessage)
        {
            Console.WriteLine(strMessage);
        }
    }
}
