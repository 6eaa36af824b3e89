/*
 * Escapes a string into a double-quoted Lua literal. Backslash, quote, newline, carriage return
 * and tab get short escapes, other control characters get decimal escapes, and everything else is
 * copied unchanged.
 */
using System.Text;

namespace CraftStudioCommon
{
    public static class StringExtensions
    {
        /// <summary>
        /// Gets the string as a quoted Lua string literal
        /// </summary>
        public static string ToLuaString(this string _strValue)
        {
            StringBuilder builder = new StringBuilder("\"");
            foreach (char c in _strValue)
            {
                switch (c)
                {
                    case '\\': builder.Append("\\\\"); break;
                    case '"': builder.Append("\\\""); break;
                    case '\n': builder.Append("\\n"); break;
                    case '\r': builder.Append("\\r"); break;
                    case '\t': builder.Append("\\t"); break;
                    default:
                        // Always three digits, so char 1 followed by '5' gives \0015 and Lua does
                        // not take the '5' as part of the escape.
                        if (c < ' ') builder.Append('\\').Append(((int)c).ToString("000"));
                        else builder.Append(c);
                        break;
                }
            }
            return builder.Append('"').ToString();
        }
    }
}
