// Stands in for the DataWindow expression language: the comparisons, and/or/not, like/in and functions the filters use.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

namespace Sybase.DataWindow
{
    internal class DwExpr
    {
        readonly List<string> t = new List<string>();
        int p;
        Func<object> root;
        Dw dw;
        int row;

        static readonly Dictionary<string, DwExpr> cache = new Dictionary<string, DwExpr>();

        public static object Eval(string text, Dw dw, int row)
        {
            DwExpr e;
            lock (cache)
                if (!cache.TryGetValue(text, out e)) cache[text] = e = new DwExpr(text);
            lock (e)
            {
                e.dw = dw; e.row = row;
                return e.root();
            }
        }

        public static bool Test(string text, Dw dw, int row) => Truth(Eval(text, dw, row));

        DwExpr(string text)
        {
            Lex(text);
            root = Or();
            if (p < t.Count) throw new ArgumentException("表达式错误: " + text);
        }

        void Lex(string s)
        {
            int i = 0;
            while (i < s.Length)
            {
                char c = s[i];
                if (char.IsWhiteSpace(c)) { i++; continue; }
                int st = i;
                if (c == '\'' || c == '"')
                {
                    var sb = new StringBuilder("'");
                    i++;
                    // A tilde keeps the next character as it is, so ~t gives the letter t and ~' a
                    // quote; in PowerBuilder strings ~t stands for a tab instead.
                    while (i < s.Length && s[i] != c) { if (s[i] == '~' && i + 1 < s.Length) i++; sb.Append(s[i++]); }
                    i++;
                    t.Add(sb.ToString());
                    continue;
                }
                if (char.IsDigit(c) || (c == '.' && i + 1 < s.Length && char.IsDigit(s[i + 1])))
                    while (i < s.Length && (char.IsDigit(s[i]) || s[i] == '.')) i++;
                else if (char.IsLetter(c) || c == '_' || c == '#' || c > 127)
                    while (i < s.Length && (char.IsLetterOrDigit(s[i]) || s[i] == '_' || s[i] == '#' || s[i] == '.' || s[i] > 127)) i++;
                else if ((c == '<' || c == '>' || c == '!') && i + 1 < s.Length && (s[i + 1] == '=' || s[i + 1] == '>')) i += 2;
                else i++;
                t.Add(s.Substring(st, i - st));
            }
        }

        string Peek => p < t.Count ? t[p] : null;
        bool Is(string w) { if (p < t.Count && string.Equals(t[p], w, StringComparison.OrdinalIgnoreCase)) { p++; return true; } return false; }
        void Need(string w) { if (!Is(w)) throw new ArgumentException("缺少 " + w); }

        Func<object> Or()
        {
            var a = And();
            while (Is("or")) { var l = a; var r = And(); a = () => Truth(l()) || Truth(r()); }
            return a;
        }

        Func<object> And()
        {
            var a = Not();
            while (Is("and")) { var l = a; var r = Not(); a = () => Truth(l()) && Truth(r()); }
            return a;
        }

        Func<object> Not()
        {
            if (Is("not")) { var a = Not(); return () => !Truth(a()); }
            return Cmp();
        }

        Func<object> Cmp()
        {
            var a = Add();
            bool neg = Is("not");
            if (Is("like")) { var r = Add(); return () => neg ^ Like(a(), r()); }
            if (Is("in"))
            {
                Need("(");
                var items = new List<Func<object>> { Add() };
                while (Is(",")) items.Add(Add());
                Need(")");
                return () => { var v = a(); return neg ^ items.Any(x => Compare(v, x()) == 0); };
            }
            string op = Peek;
            if (op == "=" || op == "<>" || op == "!=" || op == "<" || op == ">" || op == "<=" || op == ">=")
            {
                p++;
                var r = Add();
                return () =>
                {
                    object x = a(), y = r();
                    if (x == null || y == null) return false;
                    int c = Compare(x, y);
                    switch (op)
                    {
                        case "=": return c == 0;
                        case "<": return c < 0;
                        case ">": return c > 0;
                        case "<=": return c <= 0;
                        case ">=": return c >= 0;
                        default: return c != 0;
                    }
                };
            }
            return a;
        }

        Func<object> Add()
        {
            var a = Mul();
            while (Peek == "+" || Peek == "-")
            {
                string op = t[p++]; var l = a; var r = Mul();
                a = () =>
                {
                    object x = l(), y = r();
                    if (x == null || y == null) return null;
                    if (op == "+" && (x is string || y is string)) return Str(x) + Str(y);
                    return op == "+" ? Num(x) + Num(y) : Num(x) - Num(y);
                };
            }
            return a;
        }

        Func<object> Mul()
        {
            var a = Unary();
            while (Peek == "*" || Peek == "/")
            {
                string op = t[p++]; var l = a; var r = Unary();
                a = () =>
                {
                    object x = l(), y = r();
                    if (x == null || y == null) return null;
                    if (op == "*") return Num(x) * Num(y);
                    return Num(y) == 0 ? null : Num(x) / Num(y);
                };
            }
            return a;
        }

        Func<object> Unary()
        {
            if (Is("-")) { var a = Unary(); return () => { var v = a(); return v == null ? null : -Num(v); }; }
            return Primary();
        }

        Func<object> Primary()
        {
            string w = Peek ?? throw new ArgumentException("表达式不完整");
            p++;
            if (w == "(") { var a = Or(); Need(")"); return a; }
            if (w[0] == '\'') { string s = w.Substring(1); return () => s; }
            if (char.IsDigit(w[0]) || w[0] == '.') { decimal d = decimal.Parse(w, CultureInfo.InvariantCulture); return () => d; }
            if (Is("("))
            {
                var args = new List<Func<object>>();
                bool all = false;
                if (!Is(")"))
                {
                    do
                    {
                        args.Add(Or());
                        // Whatever follows "for" up to the next comma or closing bracket is
                        // skipped, so sum(x for group 1) adds up every row here; in the DataWindow
                        // a "for group" or "for page" range limits the aggregate to that group or
                        // page.
                        if (Is("for")) { all = true; while (Peek != ")" && Peek != ",") p++; }
                    } while (Is(","));
                    Need(")");
                }
                return Call(w.ToLower(), args, all);
            }
            string name = w;
            if (name.Equals("true", StringComparison.OrdinalIgnoreCase)) return () => true;
            if (name.Equals("false", StringComparison.OrdinalIgnoreCase)) return () => false;
            return () => dw.Value(row, name);
        }

        Func<object> Call(string f, List<Func<object>> a, bool all)
        {
            Func<int, object> A = i => a[i]();
            switch (f)
            {
                case "if": return () => Truth(A(0)) ? A(1) : A(2);
                case "isnull": return () => A(0) == null;
                case "isselected": return () => dw.Row(row)?.Selected == true;
                case "isrowmodified": return () => dw.Row(row)?.Mod.Count > 0;
                case "isrownew": return () => dw.Row(row)?.New == true;
                case "getrow": return () => (decimal)row;
                case "currentrow": return () => (decimal)dw.Current;
                case "rowcount": return () => (decimal)dw.B.P.Count;
                case "abs": return () => A(0) == null ? null : Math.Abs(Num(A(0)));
                case "mod": return () => Num(A(0)) % Num(A(1));
                case "len": return () => (decimal)Str(A(0)).Length;
                case "upper": return () => Str(A(0)).ToUpper();
                case "lower": return () => Str(A(0)).ToLower();
                case "trim": return () => Str(A(0)).Trim();
                case "left": return () => { string s = Str(A(0)); return s.Substring(0, Math.Min(s.Length, (int)Num(A(1)))); };
                case "right": return () => { string s = Str(A(0)); int n = Math.Min(s.Length, (int)Num(A(1))); return s.Substring(s.Length - n); };
                case "mid":
                    return () =>
                    {
                        string s = Str(A(0)); int st = Math.Max(1, (int)Num(A(1))) - 1;
                        if (st >= s.Length) return string.Empty;
                        return a.Count > 2 ? s.Substring(st, Math.Min(s.Length - st, (int)Num(A(2)))) : s.Substring(st);
                    };
                case "pos": return () => (decimal)(Str(A(0)).IndexOf(Str(A(1)), StringComparison.Ordinal) + 1);
                case "match": return () => Regex.IsMatch(Str(A(0)), Str(A(1)));
                case "string": return () => Str(A(0));
                case "number": case "dec": case "long": case "integer": case "int": case "real": case "double":
                    return () => A(0) == null ? null : Num(A(0));
                case "date": return () => { var v = A(0); return v == null ? null : Dt(v).Date; };
                case "today": return () => DateTime.Today;
                case "now": return () => DateTime.Now;
                case "daysafter": return () => A(0) == null || A(1) == null ? null : (decimal)(Dt(A(1)).Date - Dt(A(0)).Date).Days;
                case "rgb": return () => Num(A(0)) + Num(A(1)) * 256 + Num(A(2)) * 65536;
                case "lookupdisplay": { string col = t[p - 2]; return () => dw.LookupDisplay(row, col); }
                case "sum": case "max": case "min": case "avg": case "count":
                    return () =>
                    {
                        int keep = row;
                        var vals = new List<object>();
                        for (int r = 1; r <= dw.B.P.Count; r++) { row = r; vals.Add(A(0)); }
                        row = keep;
                        var nums = vals.Where(v => v != null).ToList();
                        if (f == "count") return (decimal)nums.Count;
                        if (nums.Count == 0) return null;
                        if (f == "sum") return nums.Sum(Num);
                        if (f == "avg") return nums.Average(Num);
                        nums.Sort(Compare);
                        return f == "max" ? nums.Last() : nums.First();
                    };
            }
            throw new ArgumentException("不支持的函数: " + f);
        }

        public static bool Truth(object v) => v is bool b ? b : v != null && !(v is string) && Num(v) != 0;

        public static string Str(object v) =>
            v == null ? string.Empty : v is DateTime d ? d.ToString(d.TimeOfDay.Ticks == 0 ? "yyyy-MM-dd" : "yyyy-MM-dd HH:mm:ss")
            : v is IFormattable f ? f.ToString(null, CultureInfo.InvariantCulture) : v.ToString();

        public static decimal Num(object v)
        {
            if (v == null) return 0;
            if (v is bool b) return b ? 1 : 0;
            if (v is string s) return decimal.TryParse(s, NumberStyles.Any, CultureInfo.InvariantCulture, out decimal d) ? d : 0;
            return Convert.ToDecimal(v, CultureInfo.InvariantCulture);
        }

        public static DateTime Dt(object v) => v is DateTime d ? d : DateTime.Parse(Str(v), CultureInfo.InvariantCulture);

        public static int Compare(object x, object y)
        {
            if (x == null || y == null) return x == null ? (y == null ? 0 : -1) : 1;
            if (x is DateTime || y is DateTime)
                return DateTime.TryParse(Str(x), CultureInfo.InvariantCulture, DateTimeStyles.None, out DateTime a)
                    && DateTime.TryParse(Str(y), CultureInfo.InvariantCulture, DateTimeStyles.None, out DateTime b) ? a.CompareTo(b) : string.CompareOrdinal(Str(x), Str(y));
            if ((x is string && y is string) || ((x is string || y is string) && !(IsNum(x) && IsNum(y))))
                return string.CompareOrdinal(Str(x), Str(y));
            return Num(x).CompareTo(Num(y));
        }

        internal static bool IsNum(object v) => !(v is string s) || decimal.TryParse(s, NumberStyles.Any, CultureInfo.InvariantCulture, out _);

        static bool Like(object v, object pattern)
        {
            if (v == null || pattern == null) return false;
            string re = "^" + Regex.Escape(Str(pattern)).Replace("%", ".*").Replace("_", ".") + "$";
            return Regex.IsMatch(Str(v), re, RegexOptions.Singleline);
        }
    }
}
