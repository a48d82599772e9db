using System;
using System.Text;

namespace FenviBex
{
    public static class StringExtensions
    {
        /// <summary>
        /// Keeps what the system's ANSI code page can hold; any other character becomes '?'.
        /// </summary>
        public static string ConvertUnicodeToANSI(this string text)
        {
            Encoding ansi = Encoding.Default;
            return ansi.GetString(ansi.GetBytes(text));
        }
    }
}
