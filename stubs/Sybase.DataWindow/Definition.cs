// Stands in for the DataWindow definition: reads and writes the DataWindow source syntax, and Describe/Modify paths.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Sybase.DataWindow
{
    /// <summary>One object of the definition (column, text, compute, line, button ...) and its properties.</summary>
    internal class DwObj
    {
        public string Kind;
        public Dictionary<string, string> P = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        public string Name => P.TryGetValue("name", out string s) ? s : string.Empty;
        public string Get(string key, string def = null) => P.TryGetValue(key, out string s) ? s : def;
    }

    /// <summary>A column of the result set (table(column=(...))).</summary>
    internal class DwCol
    {
        public string Name, Type = "char(255)", DbName;
        public bool Key, Update;
        public bool IsNumber => Type.StartsWith("dec") || Type.StartsWith("num") || Type.StartsWith("long") || Type.StartsWith("int")
            || Type.StartsWith("real") || Type.StartsWith("ulong") || Type.StartsWith("double");
        public bool IsDate => Type.StartsWith("date") || Type.StartsWith("time");
    }

    internal class DwDef
    {
        public List<DwCol> Cols = new List<DwCol>();
        public List<DwObj> Objs = new List<DwObj>();
        /// <summary>DataWindow-level properties by path below "DataWindow." (readonly, table.select, detail.height ...).</summary>
        public Dictionary<string, string> Dw = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        public string Data;

        public DwCol Col(string name) => Cols.FirstOrDefault(c => string.Equals(c.Name, name, StringComparison.OrdinalIgnoreCase));
        public DwObj Obj(string name) => Objs.FirstOrDefault(o => string.Equals(o.Name, name, StringComparison.OrdinalIgnoreCase));

        /// <summary>Reads a definition; one written with table columns only shows each of them as an editable column.</summary>
        public static DwDef Parse(string text)
        {
            var def = new DwDef();
            var r = new Reader(text);
            while (true)
            {
                string kind = r.Word();
                if (kind == null) break;
                if (kind.Equals("release", StringComparison.OrdinalIgnoreCase)) { r.SkipTo(';'); continue; }
                if (kind.StartsWith("$")) { r.SkipTo('\n'); continue; }
                if (kind.Equals("create", StringComparison.OrdinalIgnoreCase)) continue;
                if (!r.Take('(')) continue;
                def.Add(kind, r.List());
            }
            if (!def.Objs.Any(o => o.Kind == "column"))
                foreach (var c in def.Cols)
                    def.Objs.Add(new DwObj { Kind = "column", P = { ["band"] = "detail", ["name"] = c.Name, ["tabsequence"] = "10", ["visible"] = "1" } });
            return def;
        }

        public void Add(string kind, List<KeyValuePair<string, object>> list)
        {
            string k = kind.ToLower();
            if (k == "table")
            {
                foreach (var kv in list)
                {
                    if (kv.Value is List<KeyValuePair<string, object>> sub)
                    {
                        var c = new DwCol();
                        foreach (var p in sub)
                        {
                            string v = Convert.ToString(p.Value);
                            switch (p.Key.ToLower())
                            {
                                case "name": c.Name = v; break;
                                case "type": c.Type = v.ToLower(); break;
                                case "dbname": c.DbName = v; break;
                                case "key": c.Key = v == "yes"; break;
                                case "update": c.Update = v == "yes"; break;
                            }
                        }
                        Cols.Add(c);
                    }
                    else Dw["table." + (kv.Key.Equals("retrieve", StringComparison.OrdinalIgnoreCase) ? "select" : kv.Key)] = Convert.ToString(kv.Value);
                }
            }
            else if (k == "data")
                Data = list.Count > 0 ? Convert.ToString(list[0].Value) : string.Empty;
            else if (k == "datawindow" || k == "header" || k == "detail" || k == "summary" || k == "footer")
                foreach (var kv in list) Dw[(k == "datawindow" ? string.Empty : k + ".") + kv.Key] = Convert.ToString(kv.Value);
            else
            {
                var o = new DwObj { Kind = k };
                foreach (var kv in list) o.P[kv.Key] = Convert.ToString(kv.Value);
                if (k == "column" && o.Name == string.Empty && int.TryParse(o.Get("id"), out int id) && id <= Cols.Count)
                    o.P["name"] = Cols[id - 1].Name;
                if (o.Name != string.Empty) Objs.RemoveAll(x => string.Equals(x.Name, o.Name, StringComparison.OrdinalIgnoreCase));
                Objs.Add(o);
            }
        }

        public string Syntax()
        {
            // The release line is always fixed here, whereas the real DataWindow writes the
            // release of the engine that produces the syntax.
            var sb = new StringBuilder("release 12.5;\r\ndatawindow(");
            foreach (var kv in Dw.Where(x => !x.Key.Contains("."))) sb.Append(kv.Key).Append('=').Append(Quote(kv.Value)).Append(' ');
            sb.Append(")\r\n");
            foreach (string band in new[] { "header", "detail", "summary", "footer" })
            {
                var ps = Dw.Where(x => x.Key.StartsWith(band + ".", StringComparison.OrdinalIgnoreCase)).ToList();
                if (ps.Count == 0) continue;
                sb.Append(band).Append('(');
                foreach (var kv in ps) sb.Append(kv.Key.Substring(band.Length + 1)).Append('=').Append(Quote(kv.Value)).Append(' ');
                sb.Append(")\r\n");
            }
            sb.Append("table(");
            foreach (var c in Cols)
                sb.Append("column=(type=").Append(c.Type).Append(c.Update ? " update=yes" : string.Empty).Append(c.Key ? " key=yes" : string.Empty)
                  .Append(" name=").Append(c.Name).Append(" dbname=").Append(Quote(c.DbName ?? c.Name)).Append(" )\r\n ");
            sb.Append("retrieve=").Append(Quote(Table("select")));
            foreach (var kv in Dw.Where(x => x.Key.StartsWith("table.", StringComparison.OrdinalIgnoreCase) && !x.Key.Equals("table.select", StringComparison.OrdinalIgnoreCase)))
                sb.Append(' ').Append(kv.Key.Substring(6)).Append('=').Append(Quote(kv.Value));
            sb.Append(" )\r\n");
            foreach (var o in Objs)
            {
                sb.Append(o.Kind).Append('(');
                foreach (var kv in o.P) sb.Append(kv.Key).Append('=').Append(Quote(kv.Value)).Append(' ');
                sb.Append(")\r\n");
            }
            return sb.ToString();
        }

        public string Table(string key) => Dw.TryGetValue("table." + key, out string s) ? s : string.Empty;

        public static string Quote(string v) =>
            "\"" + (v ?? string.Empty).Replace("~", "~~").Replace("\"", "~\"").Replace("\t", "~t").Replace("\r", "~r").Replace("\n", "~n") + "\"";

        /// <summary>Reads words, quoted strings and (key=value ...) lists of the source syntax.</summary>
        internal class Reader
        {
            readonly string s;
            public int i;
            public Reader(string text) { s = text ?? string.Empty; }
            public bool End { get { Ws(); return i >= s.Length; } }
            void Ws() { while (i < s.Length && char.IsWhiteSpace(s[i])) i++; }
            public bool Take(char c) { Ws(); if (i < s.Length && s[i] == c) { i++; return true; } return false; }
            public void SkipTo(char c) { while (i < s.Length && s[i++] != c) { } }

            public string Word()
            {
                Ws();
                int st = i;
                while (i < s.Length && !char.IsWhiteSpace(s[i]) && s[i] != '(' && s[i] != ')' && s[i] != '=' && s[i] != ';') i++;
                if (i == st && i < s.Length && s[i] != '(') i++;
                return i == st ? null : s.Substring(st, i - st);
            }

            public List<KeyValuePair<string, object>> List()
            {
                var list = new List<KeyValuePair<string, object>>();
                while (!End && !Take(')'))
                {
                    string key = Word();
                    if (key == null) break;
                    if (!Take('=')) continue;
                    list.Add(new KeyValuePair<string, object>(key, Value()));
                }
                return list;
            }

            public object Value()
            {
                Ws();
                if (i >= s.Length) return string.Empty;
                char c = s[i];
                if (c == '(') { i++; return List(); }
                if (c == '"' || c == '\'') return Quoted();
                int st = i, depth = 0;
                while (i < s.Length && (depth > 0 || (!char.IsWhiteSpace(s[i]) && s[i] != ')')))
                {
                    if (s[i] == '(') depth++;
                    else if (s[i] == ')') depth--;
                    i++;
                }
                return s.Substring(st, i - st);
            }

            string Quoted()
            {
                char q = s[i++];
                var sb = new StringBuilder();
                while (i < s.Length && s[i] != q)
                {
                    char c = s[i++];
                    if (c == '~' && i < s.Length)
                    {
                        char n = s[i++];
                        sb.Append(n == 't' ? '\t' : n == 'r' ? '\r' : n == 'n' ? '\n' : n);
                    }
                    else sb.Append(c);
                }
                i++;
                return sb.ToString();
            }
        }
    }
}
