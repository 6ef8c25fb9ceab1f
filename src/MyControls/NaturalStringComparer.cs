/*
 * Orders strings by splitting them into alternating digit and non-digit runs and comparing them
 * pair by pair: numbers by value, text ordinally.
 */
using System.Text.RegularExpressions;

namespace MyControls
{
    /// <summary>
    /// Compares runs of digits by their value, so "流程2" comes before "流程10".
    /// </summary>
    public class NaturalStringComparer : IComparer<string>
    {
        private static readonly Regex Runs = new Regex(@"\d+|\D+");

        public int Compare(string x, string y)
        {
            if (x == null || y == null) return string.Compare(x, y, StringComparison.Ordinal);
            var a = Runs.Matches(x);
            var b = Runs.Matches(y);
            for (int i = 0; i < a.Count && i < b.Count; i++)
            {
                string s = a[i].Value, t = b[i].Value;
                // For example, "10" against "2" gives 1, and "02" ties with "2".
                int c = char.IsDigit(s[0]) && char.IsDigit(t[0])
                    ? decimal.Parse(s).CompareTo(decimal.Parse(t))
                    : string.Compare(s, t, StringComparison.Ordinal);
                if (c != 0) return c;
            }
            // If all shared runs tie, the string with fewer runs comes first.
            return a.Count.CompareTo(b.Count);
        }
    }
}
