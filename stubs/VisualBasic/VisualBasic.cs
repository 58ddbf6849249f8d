// Stand-in for Microsoft.VisualBasic.dll (the Visual Basic runtime), which Debian's Mono lacks:
// only the types and members that Funcion.dll calls, behaving as the runtime does for its values.
using System;
using System.Globalization;
using System.Text.RegularExpressions;
using System.Windows.Forms;

namespace Microsoft.VisualBasic
{
    public enum CompareMethod { Binary, Text }

    public enum MsgBoxStyle { OkOnly, OkCancel, AbortRetryIgnore, YesNoCancel, YesNo, RetryCancel }

    public enum MsgBoxResult { Ok = 1, Cancel, Abort, Retry, Ignore, Yes, No }

    public static class Conversion
    {
        /// <summary>
        /// Unlike Visual Basic's Val, this does not read &amp;H or &amp;O prefixes.
        /// </summary>
        public static double Val(string InputStr)
        {
            string texto = Regex.Replace(InputStr ?? "", @"[ \t\r\n]", "");
            double valor;
            double.TryParse(Regex.Match(texto, @"^[+-]?\d*\.?\d*(E[+-]?\d+)?", RegexOptions.IgnoreCase).Value,
                NumberStyles.Float, CultureInfo.InvariantCulture, out valor);
            return valor;
        }
    }

    public static class DateAndTime
    {
        public static DateTime Now => DateTime.Now;
    }

    public static class Interaction
    {
        /// <summary>
        /// A null Title gives an empty caption here, not the application name that Visual Basic
        /// shows.
        /// </summary>
        public static MsgBoxResult MsgBox(object Prompt, MsgBoxStyle Buttons = MsgBoxStyle.OkOnly, object Title = null)
        {
            return (MsgBoxResult)MessageBox.Show(Convert.ToString(Prompt), Convert.ToString(Title), (MessageBoxButtons)((int)Buttons & 7));
        }
    }

    public static class Strings
    {
        /// <summary>
        /// Returns the UTF-16 code, as AscW does; Visual Basic's Asc uses the current ANSI code
        /// page.
        /// </summary>
        public static int Asc(string String)
        {
            if (string.IsNullOrEmpty(String))
                throw new ArgumentException("String");
            return String[0];
        }

        public static string Format(object Expression, string Style = "")
        {
            IFormattable formateable = Expression as IFormattable;
            return formateable != null && Style != "" ? formateable.ToString(Style, null) : Convert.ToString(Expression);
        }

        public static int Len(string Expression) => Expression == null ? 0 : Expression.Length;

        public static string Mid(string str, int Start, int Length)
        {
            if (Start < 1 || Length < 0)
                throw new ArgumentException("Start");
            if (str == null || Start > str.Length)
                return "";
            return str.Substring(Start - 1, Math.Min(Length, str.Length - Start + 1));
        }

        /// <summary>
        /// Start, Count and Compare are ignored, so every match is replaced case-sensitively;
        /// Visual Basic honours all three.
        /// </summary>
        public static string Replace(string Expression, string Find, string Replacement, int Start = 1, int Count = -1, CompareMethod Compare = CompareMethod.Binary)
        {
            return string.IsNullOrEmpty(Expression) ? Expression : Expression.Replace(Find, Replacement ?? "");
        }

        public static string UCase(string Value) => Value?.ToUpper();
    }
}

namespace Microsoft.VisualBasic.CompilerServices
{
    public static class Conversions
    {
        private static double Numero(string Value)
        {
            double valor;
            if (Value == null || !double.TryParse(Value, NumberStyles.Any, CultureInfo.CurrentCulture, out valor))
                throw new InvalidCastException("Conversion from string \"" + Value + "\" is not valid.");
            return valor;
        }

        public static bool ToBoolean(string Value)
        {
            bool valor;
            return bool.TryParse(Value, out valor) ? valor : Numero(Value) != 0;
        }

        public static DateTime ToDate(string Value)
        {
            DateTime valor;
            if (!DateTime.TryParse(Value, CultureInfo.CurrentCulture, DateTimeStyles.AllowWhiteSpaces, out valor))
                throw new InvalidCastException("Conversion from string \"" + Value + "\" to type 'Date' is not valid.");
            return valor;
        }

        public static double ToDouble(string Value) => Numero(Value);

        public static int ToInteger(string Value) => checked((int)Math.Round(Numero(Value)));

        public static long ToLong(object Value) => Convert.ToInt64(Value, CultureInfo.CurrentCulture);

        public static string ToString(int Value) => Value.ToString();

        public static string ToString(long Value) => Value.ToString();

        public static string ToString(DateTime Value) => Value.ToString(Value.TimeOfDay.Ticks == 0 ? "d" : "G");

        public static string ToString(object Value)
        {
            if (Value is DBNull)
                throw new InvalidCastException("Conversion from type 'DBNull' to type 'String' is not valid.");
            if (Value is DateTime)
                return ToString((DateTime)Value);
            return Convert.ToString(Value, CultureInfo.CurrentCulture);
        }
    }

    public static class Operators
    {
        /// <summary>
        /// Adds only as Double or Decimal; Visual Basic's AddObject keeps types such as Integer and
        /// joins two strings instead of adding them.
        /// </summary>
        public static object AddObject(object Left, object Right)
        {
            if (Left is double || Left is float || Right is double || Right is float)
                return Convert.ToDouble(Left) + Convert.ToDouble(Right);
            return Convert.ToDecimal(Left) + Convert.ToDecimal(Right);
        }

        public static int CompareString(string Left, string Right, bool TextCompare)
        {
            return string.Compare(Left ?? "", Right ?? "", TextCompare ? StringComparison.CurrentCultureIgnoreCase : StringComparison.Ordinal);
        }
    }

    public static class ProjectData
    {
        [ThreadStatic]
        private static Exception error;

        public static void SetProjectError(Exception ex) => error = ex;

        public static void ClearProjectError() => error = null;
    }
}
