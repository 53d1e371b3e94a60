// Stands in for the DataWindow engine: the definition, the primary/filter/delete buffers and the item status.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;

namespace Sybase.DataWindow
{
    internal class DwRow
    {
        public Dictionary<string, object> Cur = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
        public Dictionary<string, object> Orig = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
        public HashSet<string> Mod = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        public bool New, Selected;

        public RowStatus Status => New ? (Mod.Count > 0 ? RowStatus.NewModified : RowStatus.New) : (Mod.Count > 0 ? RowStatus.DataModified : RowStatus.NotModified);
    }

    internal class DwBuffers
    {
        public List<DwRow> P = new List<DwRow>(), F = new List<DwRow>(), D = new List<DwRow>();
        public List<Dw> Users = new List<Dw>();
    }

    /// <summary>The working part shared by DataWindowControl, DataStore and DataWindowChild.</summary>
    internal partial class Dw
    {
        public DwDef Def = new DwDef();
        public DwBuffers B = new DwBuffers();
        public string Library = string.Empty, Object = string.Empty;
        public int Current, Redraw;
        public string CurrentColumn = string.Empty;
        public event Action<bool> Changed;
        readonly Dictionary<string, DataWindowChild> children = new Dictionary<string, DataWindowChild>(StringComparer.OrdinalIgnoreCase);

        public Dw() { B.Users.Add(this); }

        /// <summary>Tells every control on these buffers to show them again (shape: the definition changed too).</summary>
        public void Notify(bool shape = false)
        {
            foreach (var d in B.Users.ToList())
                if (d.Redraw == 0) d.Changed?.Invoke(shape && d == this);
        }

        /// <summary>Loads the object from the library list; with no library list yet it waits for one.</summary>
        public void Load(string obj)
        {
            Object = obj ?? string.Empty;
            string text = Object == string.Empty ? string.Empty : Find(Library, Object);
            if (text == null && Library == string.Empty) return;
            if (text == null) throw new DataWindowNotCreatedException("数据窗口对象不存在: " + Object);
            SetDef(DwDef.Parse(text));
        }

        public void SetBuffers(DwBuffers b)
        {
            B.Users.Remove(this);
            B = b;
            B.Users.Add(this);
        }

        public void SetDef(DwDef def)
        {
            Def = def;
            SetBuffers(new DwBuffers());
            children.Clear();
            Current = 0;
            CurrentColumn = string.Empty;
            if (!string.IsNullOrEmpty(def.Data)) ImportString(def.Data, FileSaveAsType.Text);
            Notify(true);
        }

        /// <summary>The definition file of an object: <exe folder>/<library name without extension>/<object>.srd, or a file path (.psr).</summary>
        static string Find(string libraryList, string obj)
        {
            if (File.Exists(obj)) return File.ReadAllText(obj);
            // Each library name only chooses a folder of plain .srd or .psr files here, unlike the
            // real engine, which takes the objects out of the PBL or PBD library files themselves.
            string baseDir = AppDomain.CurrentDomain.BaseDirectory;
            foreach (string lib in (libraryList ?? string.Empty).Split(new[] { ';', ',' }, StringSplitOptions.RemoveEmptyEntries))
            {
                string dir = Path.Combine(baseDir, Path.GetFileNameWithoutExtension(lib.Replace('\\', '/').Trim()));
                foreach (string ext in new[] { ".srd", ".psr" })
                    if (File.Exists(Path.Combine(dir, obj + ext))) return File.ReadAllText(Path.Combine(dir, obj + ext));
            }
            return null;
        }

        public DwRow Row(int row, DataBuffer buf = DataBuffer.Primary)
        {
            var list = List(buf);
            return row >= 1 && row <= list.Count ? list[row - 1] : null;
        }

        public List<DwRow> List(DataBuffer buf) => buf == DataBuffer.Deleted ? B.D : buf == DataBuffer.Filtered ? B.F : B.P;

        DwRow Need(int row, DataBuffer buf = DataBuffer.Primary) =>
            Row(row, buf) ?? throw new IndexOutOfRangeException("行号无效: " + row);

        /// <summary>The value of a column or computed field in a primary row.</summary>
        public object Value(int row, string name)
        {
            var r = Row(row);
            if (r != null && r.Cur.TryGetValue(name, out object v)) return v;
            var o = Def.Obj(name);
            if (o != null && o.Kind == "compute" && r != null) return DwExpr.Eval(o.Get("expression", string.Empty), this, row);
            if (r == null || Def.Col(name) != null || Def.Cols.Count == 0) return null;
            throw new ArgumentException("列不存在: " + name);
        }

        public object GetItem(int row, string col, DataBuffer buf = DataBuffer.Primary, bool original = false)
        {
            if (buf == DataBuffer.Primary && !original) { Need(row); return Value(row, col); }
            var r = Need(row, buf);
            var d = original && !r.New ? r.Orig : r.Cur;
            return d.TryGetValue(col, out object v) ? v : null;
        }

        public void SetItem(int row, string col, object value)
        {
            var r = Need(row);
            if (Def.Cols.Count > 0 && Def.Col(col) == null) throw new ArgumentException("列不存在: " + col);
            r.Cur[col] = Convert(col, value);
            r.Mod.Add(col);
            Notify();
        }

        /// <summary>A value in the column's type: decimal for numbers, DateTime for dates, string otherwise.</summary>
        public object Convert(string col, object value)
        {
            if (value == null || value is DBNull) return null;
            var c = Def.Col(col);
            if (c == null) return value;
            if (c.IsNumber)
            {
                if (value is string s) return s.Trim() == string.Empty ? null : DwExpr.Num(s);
                return DwExpr.Num(value);
            }
            if (c.IsDate)
            {
                if (value is string s) return s.Trim() == string.Empty ? null : DwExpr.Dt(s);
                return DwExpr.Dt(value);
            }
            return DwExpr.Str(value);
        }

        public int InsertRow(int before)
        {
            var r = new DwRow { New = true };
            foreach (var c in Def.Cols)
            {
                string init = Def.Obj(c.Name)?.Get("initial");
                r.Cur[c.Name] = init == null ? null : Convert(c.Name, init == "today" ? DateTime.Today : init);
            }
            if (before <= 0 || before > B.P.Count) { B.P.Add(r); before = B.P.Count; }
            else B.P.Insert(before - 1, r);
            if (Current == 0) Current = 1;
            Notify();
            return before;
        }

        public int DeleteRow(int row)
        {
            if (row == 0) row = Current;
            var r = Row(row);
            if (r == null) return -1;
            B.P.Remove(r);
            if (!r.New) B.D.Add(r);
            if (Current > B.P.Count) Current = B.P.Count;
            Notify();
            return 1;
        }

        public void Reset()
        {
            B.P.Clear(); B.F.Clear(); B.D.Clear();
            foreach (var d in B.Users) d.Current = 0; // no row is current in any DataWindow sharing the rows, so the rows a retrieve reads start at row 1 in each
            Notify();
        }

        public void ResetUpdateStatus()
        {
            foreach (var r in B.P.Concat(B.F))
            {
                r.Orig = new Dictionary<string, object>(r.Cur, StringComparer.OrdinalIgnoreCase);
                r.Mod.Clear();
                r.New = false;
            }
            B.D.Clear();
        }

        public void SetStatus(int row, RowStatus status, DataBuffer buf)
        {
            var r = Need(row, buf);
            // The status is set exactly as asked, so a New row set to DataModified stops being new
            // here, whereas PowerBuilder turns such a row into NewModified.
            r.New = status == RowStatus.New || status == RowStatus.NewModified;
            if (status == RowStatus.NotModified || status == RowStatus.New)
            {
                r.Mod.Clear();
                r.Orig = new Dictionary<string, object>(r.Cur, StringComparer.OrdinalIgnoreCase);
            }
            else if (r.Mod.Count == 0) foreach (string k in r.Cur.Keys) r.Mod.Add(k);
        }

        public int ModifiedCount => B.P.Concat(B.F).Count(r => r.Mod.Count > 0);

        public int FindRow(string expr, int start, int end)
        {
            int n = B.P.Count;
            if (n == 0) return 0;
            start = Math.Max(1, Math.Min(start, n));
            end = Math.Max(1, Math.Min(end, n));
            int step = start <= end ? 1 : -1;
            for (int r = start; ; r += step)
            {
                if (DwExpr.Test(expr, this, r)) return r;
                if (r == end) return 0;
            }
        }

        public int Filter()
        {
            string f = Def.Table("filter");
            var all = B.P.Concat(B.F).ToList();
            B.P = all; B.F = new List<DwRow>();
            if (f.Trim() != string.Empty)
            {
                var keep = new List<DwRow>();
                for (int r = 1; r <= all.Count; r++)
                    (DwExpr.Test(f, this, r) ? keep : B.F).Add(all[r - 1]);
                B.P = keep;
            }
            Current = Math.Min(Math.Max(Current, B.P.Count > 0 ? 1 : 0), B.P.Count);
            Notify();
            return 1;
        }

        public int Sort()
        {
            var keys = new List<KeyValuePair<string, bool>>();
            foreach (string part in Def.Table("sort").Split(','))
            {
                string s = part.Trim();
                if (s == string.Empty) continue;
                bool desc = false;
                int sp = s.LastIndexOf(' ');
                if (sp > 0 && (s.Substring(sp + 1).Equals("A", StringComparison.OrdinalIgnoreCase) || s.Substring(sp + 1).Equals("D", StringComparison.OrdinalIgnoreCase)))
                {
                    desc = s.Substring(sp + 1).Equals("D", StringComparison.OrdinalIgnoreCase);
                    s = s.Substring(0, sp).Trim();
                }
                keys.Add(new KeyValuePair<string, bool>(s, desc));
            }
            if (keys.Count == 0) return 1;
            var values = new Dictionary<DwRow, object[]>();
            for (int r = 1; r <= B.P.Count; r++)
                values[B.P[r - 1]] = keys.Select(k => DwExpr.Eval(k.Key, this, r)).ToArray();
            var cur = Row(Current);
            var rows = B.P;
            var idx = Enumerable.Range(0, rows.Count).ToList();
            idx.Sort((x, y) =>
            {
                for (int k = 0; k < keys.Count; k++)
                {
                    int c = DwExpr.Compare(values[rows[x]][k], values[rows[y]][k]);
                    if (c != 0) return keys[k].Value ? -c : c;
                }
                return x.CompareTo(y);
            });
            B.P = idx.Select(i => rows[i]).ToList();
            if (cur != null) Current = B.P.IndexOf(cur) + 1;
            Notify();
            return 1;
        }
    }
}
