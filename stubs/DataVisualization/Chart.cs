// Stands in for System.Windows.Forms.DataVisualization.Charting (Mono's build is not implemented): series bound from a table or filled by points, drawn as lines, columns or pies.
using System;
using System.Collections;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Text.RegularExpressions;

namespace System.Windows.Forms.DataVisualization.Charting
{
	public enum AxisArrowStyle { None, Triangle, SharpTriangle, Lines }
	public enum IntervalAutoMode { FixedCount, VariableCount }
	public enum SeriesChartType { Point, Line, Spline, Bar, Column, StackedColumn, Area, Pie, Doughnut }
	public enum Docking { Top, Right, Bottom, Left }
	public enum ChartValueType { Auto, Double, Int32, String, DateTime, Date }
	public enum TextOrientation { Auto, Horizontal, Rotated90, Rotated270, Stacked }
	public enum TickMarkStyle { None, OutsideArea, InsideArea, AcrossAxis }

	public class ChartNamedElement
	{
		public string Name { get; set; } = string.Empty;
	}

	public class NamedCollection<T> : Collection<T> where T : ChartNamedElement, new()
	{
		public T this[string name] => this.FirstOrDefault(e => e.Name == name);
		public T Add(string name)
		{
			T e = new T { Name = name };
			Add(e);
			return e;
		}
		public T FindByName(string name) => this[name];
	}

	public class Grid { public bool Enabled { get; set; } = true; public Color LineColor { get; set; } = Color.Gray; }
	public class TickMark { public TickMarkStyle TickMarkStyle { get; set; } }
	public class LabelStyle { public int Angle { get; set; } public string Format { get; set; } = string.Empty; public bool IsEndLabelVisible { get; set; } = true; }
	public class Axis
	{
		public AxisArrowStyle ArrowStyle { get; set; }
		public string Title { get; set; } = string.Empty;
		public Font TitleFont { get; set; } = Control.DefaultFont;
		public Grid MajorGrid { get; } = new Grid();
		public LabelStyle LabelStyle { get; } = new LabelStyle();
		public IntervalAutoMode IntervalAutoMode { get; set; }
		public bool IsLabelAutoFit { get; set; } = true;
		public TextOrientation TextOrientation { get; set; }
		public TickMark MinorTickMark { get; } = new TickMark();
	}
	public class ChartArea3DStyle { public bool Enable3D { get; set; } public int Rotation { get; set; } public int PointDepth { get; set; } = 100; public bool IsClustered { get; set; } }
	public class ChartArea : ChartNamedElement
	{
		public Axis AxisX { get; } = new Axis();
		public Axis AxisY { get; } = new Axis();
		public Axis AxisX2 { get; } = new Axis();
		public Axis AxisY2 { get; } = new Axis();
		public ChartArea3DStyle Area3DStyle { get; } = new ChartArea3DStyle();
		public Color BackColor { get; set; } = Color.White;
	}

	public class DataPoint
	{
		public object XValue { get; set; }
		public double[] YValues { get; set; } = new double[1];
		public string Label { get; set; } = string.Empty;
		public string AxisLabel { get; set; } = string.Empty;
		public string ToolTip { get; set; } = string.Empty;
		public Color Color { get; set; } = Color.Empty;
	}
	public class DataPointCollection : Collection<DataPoint>
	{
		public int AddXY(object x, params object[] y)
		{
			Add(new DataPoint { XValue = x, AxisLabel = Convert.ToString(x), YValues = y.Select(v => Convert.ToDouble(v)).ToArray() });
			return Count - 1;
		}
		public int AddY(params object[] y) => AddXY(Count + 1, y);
	}
	public class Series : ChartNamedElement
	{
		public string ChartArea { get; set; } = string.Empty;
		public string Legend { get; set; } = string.Empty;
		public SeriesChartType ChartType { get; set; } = SeriesChartType.Column;
		public bool IsValueShownAsLabel { get; set; }
		public bool IsVisibleInLegend { get; set; } = true;
		public int BorderWidth { get; set; } = 1;
		public string YValueMembers { get; set; } = string.Empty;
		public string XValueMember { get; set; } = string.Empty;
		public ChartValueType XValueType { get; set; }
		public int YValuesPerPoint { get; set; } = 1;
		public string Label { get; set; } = string.Empty;
		public string ToolTip { get; set; } = string.Empty;
		public Color Color { get; set; } = Color.Empty;
		public Color LabelForeColor { get; set; } = Color.Black;
		public Font Font { get; set; } = Control.DefaultFont;
		public DataPointCollection Points { get; } = new DataPointCollection();
		// Custom attributes (PieLabelStyle ...), kept only.
		readonly Collections.Generic.Dictionary<string, string> __custom = new Collections.Generic.Dictionary<string, string>();
		public string this[string name] { get { __custom.TryGetValue(name, out string v); return v; } set { __custom[name] = value; } }
	}
	public class LegendItem : ChartNamedElement { public Color Color { get; set; } }
	public class Legend : ChartNamedElement
	{
		public Docking Docking { get; set; } = Docking.Right;
		public StringAlignment Alignment { get; set; }
		public string Title { get; set; } = string.Empty;
		public Font Font { get; set; } = Control.DefaultFont;
		public Color BackColor { get; set; } = Color.Transparent;
		public bool Enabled { get; set; } = true;
		public Collection<LegendItem> CustomItems { get; } = new Collection<LegendItem>();
	}
	public class Title : ChartNamedElement
	{
		public string Text { get; set; } = string.Empty;
		public Font Font { get; set; } = Control.DefaultFont;
		public Color ForeColor { get; set; } = Color.Black;
		public ContentAlignment Alignment { get; set; } = ContentAlignment.MiddleCenter;
		public Docking Docking { get; set; } = Docking.Top;
		public int DockingOffset { get; set; }
		public string ToolTip { get; set; } = string.Empty;
	}

	public class Chart : Control, ISupportInitialize
	{
		static readonly Color[] Palette = { Color.SteelBlue, Color.OrangeRed, Color.SeaGreen, Color.Goldenrod, Color.MediumPurple, Color.Sienna, Color.Teal, Color.Crimson };
		public NamedCollection<ChartArea> ChartAreas { get; } = new NamedCollection<ChartArea>();
		public NamedCollection<Series> Series { get; } = new NamedCollection<Series>();
		public NamedCollection<Legend> Legends { get; } = new NamedCollection<Legend>();
		public NamedCollection<Title> Titles { get; } = new NamedCollection<Title>();
		// A data source set and not yet bound is bound when the chart draws, as the real chart does; the same source set again stays bound to its old rows.
		object __source;
		bool __bound;
		public object DataSource { get => __source; set { if (value != __source) { __source = value; __bound = false; } } }
		public Color BorderlineColor { get; set; }

		public Chart()
		{
			DoubleBuffered = true;
			ResizeRedraw = true; // made smaller, it draws its picture again at its new size
			BackColor = Color.White;
		}
		public void BeginInit() { }
		public void EndInit() { }

		// Each series with value members takes one point per row of the data source; a series without an X member takes the first series' X.
		public void DataBind()
		{
			IList rows = DataSource is IListSource ls ? ls.GetList() : DataSource as IList;
			if (rows == null) return;
			__bound = true;
			PropertyDescriptorCollection props = rows is ITypedList tl ? tl.GetItemProperties(null) : null;
			Func<object, string, object> value = (row, member) => props != null ? props[member]?.GetValue(row) : TypeDescriptor.GetProperties(row)[member]?.GetValue(row);
			string xmember = Series.Select(s => s.XValueMember).FirstOrDefault(m => !string.IsNullOrEmpty(m));
			foreach (Series s in Series.Where(s => !string.IsNullOrEmpty(s.YValueMembers)))
			{
				s.Points.Clear();
				string lx = string.IsNullOrEmpty(s.XValueMember) ? xmember : s.XValueMember;
				foreach (object row in rows)
				{
					object[] y = s.YValueMembers.Split(',').Select(m => value(row, m.Trim())).Select(v => v == null || v is DBNull || Convert.ToString(v) == string.Empty ? 0.0 : v).ToArray();
					s.Points.AddXY(lx == null ? s.Points.Count + 1 : value(row, lx), y);
				}
			}
			Invalidate();
		}

		// A point's label: the series' Label with its keywords replaced (#VALX the X value, #VAL or #VALY the first Y value, #VALY2 ... the others, each with a {format} if given), else its first value.
		static string LabelText(Series s, DataPoint p)
		{
			if (s.Label == string.Empty) return p.YValues[0].ToString("0.##");
			return Regex.Replace(s.Label, @"#VAL(X|Y(\d*))?(\{([^}]*)\})?", m => m.Groups[1].Value == "X" ? Convert.ToString(p.XValue)
				: p.YValues[m.Groups[2].Value == string.Empty ? 0 : int.Parse(m.Groups[2].Value) - 1].ToString(m.Groups[4].Success ? m.Groups[4].Value : "0.##"));
		}

		protected override void OnPaint(PaintEventArgs e)
		{
			base.OnPaint(e);
			if (!__bound && DataSource != null) DataBind();
			Graphics gr = e.Graphics;
			Rectangle area = ClientRectangle;
			area.Inflate(-10, -10);
			foreach (Title t in Titles)
			{
				SizeF size = gr.MeasureString(t.Text, t.Font);
				using (Brush b = new SolidBrush(t.ForeColor))
					gr.DrawString(t.Text, t.Font, b, area.Left + (area.Width - size.Width) / 2, t.Docking == Docking.Bottom ? area.Bottom - size.Height : area.Top);
				if (t.Docking == Docking.Bottom) area.Height -= (int)size.Height; else { area.Y += (int)size.Height; area.Height -= (int)size.Height; }
			}
			for (int i = 0; i < Series.Count; i++)
			{
				Color c = Series[i].Color.IsEmpty ? Palette[i % Palette.Length] : Series[i].Color;
				using (Brush b = new SolidBrush(c))
					gr.DrawString(Series[i].Name, Font, b, area.Left + i * area.Width / Math.Max(1, Series.Count), area.Top);
			}
			area.Y += Font.Height + 4;
			area.Height -= Font.Height + 4;
			if (area.Width <= 0 || area.Height <= 0 || Series.Count == 0) return;
			if (Series.Any(s => s.ChartType == SeriesChartType.Pie || s.ChartType == SeriesChartType.Doughnut))
			{
				Series ps = Series.First(s => s.ChartType == SeriesChartType.Pie || s.ChartType == SeriesChartType.Doughnut);
				DataPointCollection pts = ps.Points;
				double total = pts.Sum(p => Math.Abs(p.YValues[0]));
				float start = 0;
				bool outside = ps["PieLabelStyle"] == "Outside";
				int side = Math.Min(area.Width, area.Height) * (outside ? 3 : 4) / 4; // room around the pie for labels outside it
				float r = side / 2f, cx = area.Left + area.Width / 2f, cy = area.Top + area.Height / 2f;
				float[] mid = new float[pts.Count];
				for (int i = 0; i < pts.Count && total > 0; i++)
				{
					float sweep = (float)(Math.Abs(pts[i].YValues[0]) / total * 360);
					using (Brush b = new SolidBrush(pts[i].Color.IsEmpty ? Palette[i % Palette.Length] : pts[i].Color))
						gr.FillPie(b, cx - r, cy - r, side, side, start, sweep);
					mid[i] = (float)((start + sweep / 2) * Math.PI / 180);
					start += sweep;
				}
				// Each slice's label on it, or beside it at the end of a line (PieLabelStyle Outside).
				for (int i = 0; i < pts.Count && total > 0 && ps.IsValueShownAsLabel; i++)
				{
					string label = LabelText(ps, pts[i]);
					SizeF size = gr.MeasureString(label, Font);
					float cos = (float)Math.Cos(mid[i]), sin = (float)Math.Sin(mid[i]), lr = outside ? r * 1.1f : r * 0.6f;
					if (outside) gr.DrawLine(Pens.Black, cx + r * cos, cy + r * sin, cx + lr * cos, cy + lr * sin);
					gr.DrawString(label, Font, Brushes.Black, cx + lr * cos - (outside ? (cos < 0 ? size.Width : 0) : size.Width / 2), cy + lr * sin - size.Height / 2);
				}
				return;
			}
			area.Height -= Font.Height + 2; // the points' labels under the axis stay inside the chart
			// A stacked column's segment starts where the stacked series before it end at that point; the axis takes the stacks' tops.
			Func<int, int, double> below = (si, i) => Series[si].ChartType != SeriesChartType.StackedColumn ? 0 : Series.Take(si).Where(o => o.ChartType == SeriesChartType.StackedColumn && i < o.Points.Count).Sum(o => o.Points[i].YValues[0]);
			var tops = Series.SelectMany((s, si) => s.Points.Select((p, i) => below(si, i) + p.YValues[0])).DefaultIfEmpty(0).ToArray();
			double max = Math.Max(1, tops.Max());
			double min = Math.Min(0, tops.Min());
			int n = Math.Max(1, Series.Max(s => s.Points.Count));
			float step = (float)area.Width / n;
			Func<double, float> ypos = v => area.Bottom - (float)((v - min) / (max - min) * area.Height);
			gr.DrawLine(Pens.Black, area.Left, area.Bottom, area.Right, area.Bottom);
			gr.DrawLine(Pens.Black, area.Left, area.Top, area.Left, area.Bottom);
			for (int i = 0; i < n; i++)
			{
				DataPoint p = Series.Select(s => i < s.Points.Count ? s.Points[i] : null).FirstOrDefault(x => x != null);
				if (p != null) gr.DrawString(p.AxisLabel, Font, Brushes.Black, area.Left + (i + 0.5f) * step - gr.MeasureString(p.AxisLabel, Font).Width / 2, area.Bottom + 2); // under its point, at the slot's centre
			}
			for (int si = 0; si < Series.Count; si++)
			{
				Series s = Series[si];
				Color c = s.Color.IsEmpty ? Palette[si % Palette.Length] : s.Color;
				PointF[] pts = s.Points.Select((p, i) => new PointF(area.Left + (i + 0.5f) * step, ypos(below(si, i) + p.YValues[0]))).ToArray();
				float[] foot = s.Points.Select((p, i) => ypos(below(si, i))).ToArray(); // where each point's column or segment starts
				bool stacked = s.ChartType == SeriesChartType.StackedColumn; // the stacked series share one column per point
				float lx = 0; // a column's label stands over its own column, a stacked one's in its own segment
				if (s.ChartType == SeriesChartType.Column || stacked || s.ChartType == SeriesChartType.Bar)
				{
					float w = stacked ? step / 2 : step / (Series.Count + 1);
					lx = stacked ? 0 : w * (si + 1) - step / 2;
					using (Brush b = new SolidBrush(c))
						for (int i = 0; i < pts.Length; i++)
							gr.FillRectangle(b, stacked ? pts[i].X - w / 2 : pts[i].X - step / 2 + w * (si + 0.5f), Math.Min(pts[i].Y, foot[i]), w, Math.Abs(foot[i] - pts[i].Y));
				}
				else if (pts.Length > 1)
					using (Pen pen = new Pen(c, s.BorderWidth))
					{
						// A smoothed curve runs from point to point without swinging past them, so it stays inside the plot area: each point's slope is its neighbours' mean,
						// flat at a top, a bottom or beside an equal point, and at most three times its smaller rise (the curve between two points stays between their heights).
						Func<int, float> slope = i => { float d0 = i > 0 ? pts[i].Y - pts[i - 1].Y : 0, d1 = i < pts.Length - 1 ? pts[i + 1].Y - pts[i].Y : 0; return d0 * d1 <= 0 ? 0 : Math.Sign(d0) * Math.Min(Math.Abs(d0 + d1) / 2, 3 * Math.Min(Math.Abs(d0), Math.Abs(d1))); };
						if (s.ChartType == SeriesChartType.Spline) gr.DrawBeziers(pen, Enumerable.Range(0, pts.Length * 3 - 2).Select(k => k % 3 == 0 ? pts[k / 3] : k % 3 == 1 ? new PointF(pts[k / 3].X + step / 3, pts[k / 3].Y + slope(k / 3) / 3) : new PointF(pts[k / 3 + 1].X - step / 3, pts[k / 3 + 1].Y - slope(k / 3 + 1) / 3)).ToArray());
						else gr.DrawLines(pen, pts);
					}
				if (s.IsValueShownAsLabel)
					for (int i = 0; i < pts.Length; i++)
					{
						string label = LabelText(s, s.Points[i]);
						gr.DrawString(label, Font, Brushes.Black, pts[i].X + lx - gr.MeasureString(label, Font).Width / 2, stacked ? (pts[i].Y + foot[i] - Font.Height) / 2 : pts[i].Y - Font.Height);
					}
			}
		}
	}
}
