using System;
using System.Drawing;
using System.Text.RegularExpressions;

namespace itask
{
    class Util
    {
        private static Regex VAR = new Regex("\\$\\{([^}]*)\\}");

        /// <summary>
        /// Run-time value: each ${NAME} becomes the value of global NAME, other text stays as is.
        /// </summary>
        public static string val(string text)
        {
            if (null == text) return text;
            return VAR.Replace(text, m => Globals.getGlobal(m.Groups[1].Value));
        }

        /// <summary>
        /// Load-time value: ${CTX} becomes the program's folder.
        /// </summary>
        public static string render(string text)
        {
            if (null == text) return text;
            return text.Replace("${CTX}", Context.CTX);
        }

        /// <summary>
        /// The condition of profiles, FLOW IF and Apps.exitApp. Ordering ops compare as numbers
        /// when both sides parse, else as text; an unknown op fits nothing.
        /// </summary>
        public static bool fit(string value, string op, string target)
        {
            value = value + "";
            target = target + "";
            switch (op)
            {
                case "ALL":
                    return true;
                case "=":
                    return compare(value, target) == 0;
                case "!=":
                    return compare(value, target) != 0;
                case "CONTAINS":
                    return value.Contains(target);
                case ">":
                    return compare(value, target) > 0;
                case ">=":
                    return compare(value, target) >= 0;
                case "<":
                    return compare(value, target) < 0;
                case "<=":
                    return compare(value, target) <= 0;
            }
            return false;
        }

        private static int compare(string value, string target)
        {
            double a, b;
            if (double.TryParse(value, out a) && double.TryParse(target, out b))
            {
                return a.CompareTo(b);
            }
            return String.CompareOrdinal(value, target);
        }

        /// <summary>
        /// "#RRGGBB" or a colour name, the reverse of ColorTranslator.ToHtml.
        /// </summary>
        public static Color color(string text)
        {
            return ColorTranslator.FromHtml(text);
        }

        /// <summary>
        /// Turns \uXXXX escapes into their characters.
        /// </summary>
        public static string unicode(string text)
        {
            if (null == text) return text;
            return Regex.Replace(text, "\\\\u([0-9a-fA-F]{4})", m => ((char)Convert.ToInt32(m.Groups[1].Value, 16)).ToString());
        }
    }
}
