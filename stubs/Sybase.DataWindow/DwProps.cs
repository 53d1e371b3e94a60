// Stands in for DataWindow Describe/Modify, import/export of text data, drop-down children and shared buffers.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace Sybase.DataWindow
{
    internal partial class Dw
    {
        public string Describe(string path)
        {
            path = (path ?? string.Empty).Trim();
            if (path.StartsWith("evaluate", StringComparison.OrdinalIgnoreCase))
            {
                var rd = new DwDef.Reader(path.Substring(path.IndexOf('(') + 1));
                string expr = System.Convert.ToString(rd.Value());
                rd.Take(',');
                int.TryParse(System.Convert.ToString(rd.Value()).Trim(')', ' '), out int row);
                try { return DwExpr.Str(DwExpr.Eval(expr, this, row)); }
                catch (Exception) { return "!"; }
            }
            string lower = path.ToLower();
            if (lower.StartsWith("datawindow."))
            {
                string key = lower.Substring(11);
                switch (key)
                {
                    case "syntax": return Def.Syntax();
                    case "data": return DataText('\t');
                    case "table.sqlselect": return Def.Table("select");
                    case "readonly": return Def.Dw.TryGetValue(key, out string ro) ? ro : "no";
                }
                return Def.Dw.TryGetValue(key, out string v) ? v : key.StartsWith("table.") ? string.Empty : "?";
            }
            int dot = path.IndexOf('.');
            if (dot < 0) return "!";
            string name = path.Substring(0, dot), prop = lower.Substring(dot + 1).Replace("dddw_", "dddw.");
            var o = Def.Obj(name);
            var c = Def.Col(name);
            if (prop == "coltype" && c != null) return c.Type;
            if (prop == "dbname" && c != null) return c.DbName ?? c.Name;
            if (o == null) return c == null ? "!" : prop == "type" ? "column" : "?";
            if (prop == "type") return o.Kind;
            return o.Get(prop) ?? (prop == "visible" ? "1" : "?");
        }

        public string Modify(string text)
        {
            var rd = new DwDef.Reader(text);
            string err = string.Empty;
            while (!rd.End)
            {
                string path = rd.Word();
                if (path == null) break;
                if (path.Equals("create", StringComparison.OrdinalIgnoreCase))
                {
                    string kind = rd.Word();
                    if (kind != null && rd.Take('(')) Def.Add(kind, rd.List());
                    continue;
                }
                if (path.Equals("destroy", StringComparison.OrdinalIgnoreCase))
                {
                    string n = rd.Word();
                    if (n != null && n.Equals("column", StringComparison.OrdinalIgnoreCase)) n = rd.Word();
                    Def.Objs.RemoveAll(o => string.Equals(o.Name, n, StringComparison.OrdinalIgnoreCase));
                    continue;
                }
                if (!rd.Take('=')) return "Line 1 Column " + rd.i + ": incorrect syntax.";
                string value = System.Convert.ToString(rd.Value());
                if (path.StartsWith("datawindow.", StringComparison.OrdinalIgnoreCase))
                {
                    string key = path.Substring(11).ToLower();
                    Def.Dw[key == "table.sqlselect" ? "table.select" : key] = value;
                    continue;
                }
                int dot = path.IndexOf('.');
                var dwobj = dot > 0 ? Def.Obj(path.Substring(0, dot)) : null;
                if (dwobj == null) { err = "Unknown object " + path; continue; }
                string prop = path.Substring(dot + 1).ToLower();
                dwobj.P[prop] = value;
                if (prop.StartsWith("dddw.")) children.Remove(dwobj.Name);
            }
            Notify(true);
            return err;
        }

        public string DataText(char sep) =>
            string.Join("\r\n", B.P.Select(r => string.Join(sep.ToString(), Def.Cols.Select(c =>
            {
                string s = r.Cur.TryGetValue(c.Name, out object v) ? DwExpr.Str(v) : string.Empty;
                return sep == ',' && (s.Contains(",") || s.Contains("\"") || s.Contains("\n")) ? "\"" + s.Replace("\"", "\"\"") + "\"" : s;
            }))));

        public int ImportString(string text, FileSaveAsType type)
        {
            // An empty or null string gives 0 here, whereas the DataWindow's ImportString returns
            // -1 when the string holds no rows.
            if (string.IsNullOrEmpty(text)) return 0;
            int n = 0;
            foreach (string line in text.Replace("\r\n", "\n").Split('\n'))
            {
                if (line.Trim() == string.Empty) continue;
                var fields = type == FileSaveAsType.Csv ? SplitCsv(line) : line.Split('\t');
                var r = new DwRow { New = true };
                for (int i = 0; i < Def.Cols.Count; i++)
                {
                    string col = Def.Cols[i].Name;
                    try { r.Cur[col] = i < fields.Length ? Convert(col, fields[i]) : null; }
                    catch (FormatException) { r.Cur[col] = null; }
                    r.Mod.Add(col);
                }
                B.P.Add(r);
                n++;
            }
            foreach (var d in B.Users) if (d.Current == 0 && B.P.Count > 0) d.Current = 1; // row 1 is current in each DataWindow sharing the rows
            Notify();
            return n;
        }

        static string[] SplitCsv(string line)
        {
            var list = new List<string>();
            var sb = new StringBuilder();
            bool q = false;
            for (int i = 0; i < line.Length; i++)
            {
                char c = line[i];
                if (q && c == '"' && i + 1 < line.Length && line[i + 1] == '"') { sb.Append('"'); i++; }
                else if (c == '"') q = !q;
                else if (c == ',' && !q) { list.Add(sb.ToString()); sb.Clear(); }
                else sb.Append(c);
            }
            list.Add(sb.ToString());
            return list.ToArray();
        }

        public int SaveAs(string file, FileSaveAsType type)
        {
            string text;
            if (type == FileSaveAsType.Csv)
                text = string.Join(",", Def.Cols.Select(c => c.Name)) + "\r\n" + DataText(',');
            else if (type == FileSaveAsType.Text)
                text = string.Join("\t", Def.Cols.Select(c => c.Name)) + "\r\n" + DataText('\t');
            else if (type == FileSaveAsType.HtmlTable)
                text = "<html><head><meta charset=\"utf-8\"></head><body><table border=\"1\">\r\n" + string.Join("\r\n", Table().Select((r, i) =>
                    "<tr>" + string.Concat(r.Select(v => (i == 0 ? "<th>" : "<td>") + System.Net.WebUtility.HtmlEncode(v) + (i == 0 ? "</th>" : "</td>"))) + "</tr>")) + "\r\n</table></body></html>\r\n";
            else if (type == FileSaveAsType.Xlsx)
            {
                var book = new NPOI.XSSF.UserModel.XSSFWorkbook();
                var sheet = book.CreateSheet("Sheet1");
                var rows = Table();
                for (int i = 0; i < rows.Count; i++)
                {
                    var xr = sheet.CreateRow(i);
                    for (int j = 0; j < rows[i].Count; j++)
                    {
                        var cell = xr.CreateCell(j);
                        object v = i == 0 ? null : Value(i, Shown()[j].Name);
                        if (v is decimal || v is double || v is int || v is long) cell.SetCellValue(System.Convert.ToDouble(v));
                        else cell.SetCellValue(rows[i][j]);
                    }
                }
                using (var fs = File.Create(file)) book.Write(fs);
                return 1;
            }
            else
                text = Def.Syntax() + "data(text=" + DwDef.Quote(DataText('\t')) + ")\r\n";
            File.WriteAllText(file, text, Encoding.UTF8);
            return 1;
        }

        /// <summary>The visible columns of the detail band, in x order (all columns when the definition places none).</summary>
        public List<DwCol> Shown()
        {
            var objs = Def.Objs.Where(o => o.Kind == "column" && !o.Get("visible", "1").StartsWith("0")).OrderBy(o => int.TryParse(o.Get("x"), out int x) ? x : 0).Select(o => Def.Col(o.Name)).Where(c => c != null).ToList();
            return Def.Objs.Any(o => o.Kind == "column") ? objs : Def.Cols.ToList();
        }

        /// <summary>The rows as shown: the columns' header texts, then each row's display texts.</summary>
        List<List<string>> Table()
        {
            var cols = Shown();
            var rows = new List<List<string>> { cols.Select(c => Def.Obj(c.Name + "_t")?.Get("text") ?? c.Name).ToList() };
            for (int r = 1; r <= B.P.Count; r++) rows.Add(cols.Select(c => LookupDisplay(r, c.Name)).ToList());
            return rows;
        }

        public DataWindowChild GetChild(string col)
        {
            if (children.TryGetValue(col, out DataWindowChild child)) return child;
            child = new DataWindowChild();
            child.Dw.Library = Library;
            string name = Def.Obj(col)?.Get("dddw.name");
            if (!string.IsNullOrEmpty(name))
                try { child.Dw.Load(name); }
                catch (DataWindowNotCreatedException) { }
            return children[col] = child;
        }

        /// <summary>The text shown for a column's value: from its drop-down child, or from its code table (values="text~tvalue/...").</summary>
        public string LookupDisplay(int row, string col)
        {
            object v = Value(row, col);
            var o = Def.Obj(col);
            string values = o?.Get("values");
            if (!string.IsNullOrEmpty(values))
                foreach (string pair in values.Split('/'))
                {
                    var parts = pair.Split('\t');
                    if (parts.Length == 2 && parts[1] == DwExpr.Str(v)) return parts[0];
                }
            string data = o?.Get("dddw.datacolumn"), disp = o?.Get("dddw.displaycolumn");
            if (data != null && disp != null)
                foreach (var r in GetChild(col).Dw.B.P)
                    if (r.Cur.TryGetValue(data, out object dv) && DwExpr.Compare(dv, v) == 0)
                        return DwExpr.Str(r.Cur.TryGetValue(disp, out object d) ? d : null);
            return DwExpr.Str(v);
        }

        public int RowsMove(int start, int end, DataBuffer from, Dw target, int before, DataBuffer to)
        {
            var src = List(from);
            if (start < 1 || end > src.Count || start > end) return -1;
            var rows = src.GetRange(start - 1, end - start + 1);
            src.RemoveRange(start - 1, rows.Count);
            var dst = target.List(to);
            dst.InsertRange(Math.Max(0, Math.Min(before - 1, dst.Count)), rows);
            Notify();
            target.Notify();
            return 1;
        }

        public void ShareData(Dw target)
        {
            target.SetBuffers(B);
            target.Current = Math.Min(Math.Max(1, target.Current), B.P.Count);
            target.Notify();
        }
    }
}

namespace Sybase.DataWindow
{
    internal partial class Dw
    {
        public string GetString(int row, string col, DataBuffer buf, bool original)
        {
            object v = GetItem(row, col, buf, original);
            return v == null ? null : DwExpr.Str(v);
        }

        public decimal GetNumber(int row, string col, DataBuffer buf, bool original) => DwExpr.Num(GetItem(row, col, buf, original));

        public DateTime GetDate(int row, string col, DataBuffer buf, bool original)
        {
            object v = GetItem(row, col, buf, original);
            return v == null ? default(DateTime) : DwExpr.Dt(v);
        }

        public int ImportFile(string file, FileSaveAsType type) =>
            File.Exists(file) ? ImportString(File.ReadAllText(file, Encoding.Default), type) : -1;
    }
}
