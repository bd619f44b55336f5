// Stand-in for System.Windows.Forms.DataVisualization.Charting, whose Mono build throws NotImplementedException: only the members Form_DataRec calls, drawing the series as lines.
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;

namespace System.Windows.Forms.DataVisualization.Charting
{
    /// <summary>
    /// A control that paints its chart areas: the plot rectangle filled with the area's BackColor,
    /// the grid lines of each axis, the axis labels (the custom labels, or else the values at each
    /// interval), and each series as lines (FastLine) or points (FastPoint) scaled over its axes'
    /// Minimum..Maximum. Adding or clearing areas, series, points or custom labels repaints it;
    /// other settings are read at the next paint.
    /// </summary>
    public class Chart : Control, ISupportInitialize
    {
        private const float TickLength = 4f;
        private bool repaintPending;

        public Chart()
        {
            SetStyle(ControlStyles.UserPaint | ControlStyles.AllPaintingInWmPaint
                | ControlStyles.OptimizedDoubleBuffer | ControlStyles.ResizeRedraw, true);
            ChartAreas = new ChartElementCollection<ChartArea>(this);
            Series = new ChartElementCollection<Series>(this);
        }

        public ChartElementCollection<ChartArea> ChartAreas { get; }
        public ChartElementCollection<Series> Series { get; }
        public LegendCollection Legends { get; } = new LegendCollection();
        public TitleCollection Titles { get; } = new TitleCollection();

        public void BeginInit()
        {
        }

        public void EndInit()
        {
            Invalidate();
        }

        // One repaint request per paint is enough, however many points are added meanwhile.
        internal void Changed()
        {
            if (repaintPending || !IsHandleCreated) return;
            repaintPending = true;
            Invalidate();
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            repaintPending = false;
            foreach (ChartArea area in ChartAreas)
            {
                PaintArea(e.Graphics, area);
            }
            base.OnPaint(e);
        }

        private void PaintArea(Graphics g, ChartArea area)
        {
            RectangleF box = Percent(ClientRectangle, area.Position);
            RectangleF plot = Percent(box, area.InnerPlotPosition);
            if (plot.Width < 1f || plot.Height < 1f) return;

            AxisScale xs = MakeScale(area, area.AxisX, true, plot.Left, plot.Right);
            AxisScale ys = MakeScale(area, area.AxisY, false, plot.Bottom, plot.Top);

            if (!area.BackColor.IsEmpty)
            {
                using (var brush = new SolidBrush(area.BackColor)) g.FillRectangle(brush, plot);
            }
            DrawGrid(g, area.AxisX.MinorGrid, xs, plot, true);
            DrawGrid(g, area.AxisY.MinorGrid, ys, plot, false);
            DrawGrid(g, area.AxisX.MajorGrid, xs, plot, true);
            DrawGrid(g, area.AxisY.MajorGrid, ys, plot, false);

            GraphicsState state = g.Save();
            g.IntersectClip(plot);
            foreach (Series series in Series)
            {
                if (InArea(series, area)) DrawSeries(g, series, xs, ys);
            }
            g.Restore(state);

            g.DrawLine(Pens.Black, plot.Left, plot.Top, plot.Left, plot.Bottom);
            g.DrawLine(Pens.Black, plot.Left, plot.Bottom, plot.Right, plot.Bottom);
            DrawLabels(g, area.AxisX, xs, plot, true);
            DrawLabels(g, area.AxisY, ys, plot, false);
        }

        private static RectangleF Percent(RectangleF r, ElementPosition p)
        {
            return new RectangleF(r.X + r.Width * p.X / 100f, r.Y + r.Height * p.Y / 100f, r.Width * p.Width / 100f, r.Height * p.Height / 100f);
        }

        private bool InArea(Series series, ChartArea area)
        {
            return string.IsNullOrEmpty(series.ChartArea) ? ChartAreas.IndexOf(area) == 0 : series.ChartArea == area.Name;
        }

        private static bool IsFinite(double v) => !double.IsNaN(v) && !double.IsInfinity(v);

        /// <summary>Maps axis values to pixels: Min to From, Max to To.</summary>
        private struct AxisScale
        {
            internal double Min, Max, Step;
            internal float From, To;

            internal float Pixel(double v)
            {
                double p = From + (v - Min) / (Max - Min) * (To - From);
                return (float)Math.Max(-1e6, Math.Min(1e6, p));
            }

            internal bool Holds(double v)
            {
                double slack = (Max - Min) * 1e-9;
                return v >= Min - slack && v <= Max + slack;
            }

            internal double Clamp(double v) => Math.Max(Min, Math.Min(Max, v));

            /// <summary>The values from Min at each interval (NaN or 0: Step) up to Max; none when there would be over 1000.</summary>
            internal IEnumerable<double> Steps(double interval)
            {
                double step = interval > 0 ? interval : Step;
                if ((Max - Min) / step > 1000) yield break;
                for (int i = 0; Holds(Min + i * step); i++) yield return Min + i * step;
            }
        }

        // An unset Minimum or Maximum takes the range of the area's data; an unset Interval a fifth of the range.
        private AxisScale MakeScale(ChartArea area, Axis axis, bool isX, float from, float to)
        {
            double min = axis.Minimum, max = axis.Maximum;
            if (double.IsNaN(min) || double.IsNaN(max))
            {
                double lo = double.PositiveInfinity, hi = double.NegativeInfinity;
                foreach (Series series in Series)
                {
                    if (!InArea(series, area)) continue;
                    List<double> xv = series.Points.xValues, yv = series.Points.yValues;
                    for (int i = 0; i < xv.Count; i++)
                    {
                        if (!IsFinite(xv[i]) || !IsFinite(yv[i])) continue;
                        double v = isX ? xv[i] : yv[i];
                        lo = Math.Min(lo, v);
                        hi = Math.Max(hi, v);
                    }
                }
                if (lo > hi) { lo = 0; hi = 1; }
                if (double.IsNaN(min)) min = lo;
                if (double.IsNaN(max)) max = hi;
            }
            if (!IsFinite(min)) min = 0;
            if (!IsFinite(max) || max <= min) max = min + 1;
            // An unset range here is exactly the data's minimum and maximum, and the interval is a
            // fifth of it. Data from 3 to 8 thus gives a step of 1, with grid lines and labels at
            // 3 through 8. The library instead widens an automatic range and interval to rounded
            // values.
            double step = axis.Interval > 0 ? axis.Interval : (max - min) / 5;
            return new AxisScale { Min = min, Max = max, Step = step, From = from, To = to };
        }

        private static DashStyle Dash(ChartDashStyle style)
        {
            switch (style)
            {
                case ChartDashStyle.Dash: return DashStyle.Dash;
                case ChartDashStyle.Dot: return DashStyle.Dot;
                default: return DashStyle.Solid;
            }
        }

        private static void DrawGrid(Graphics g, Grid grid, AxisScale s, RectangleF plot, bool isX)
        {
            if (!grid.Enabled) return;
            using (var pen = new Pen(grid.LineColor))
            {
                pen.DashStyle = Dash(grid.LineDashStyle);
                foreach (double v in s.Steps(grid.Interval))
                {
                    float p = s.Pixel(v);
                    if (isX) g.DrawLine(pen, p, plot.Top, p, plot.Bottom);
                    else g.DrawLine(pen, plot.Left, p, plot.Right, p);
                }
            }
        }

        private static void DrawSeries(Graphics g, Series series, AxisScale xs, AxisScale ys)
        {
            Color color = series.Color;
            List<double> xv = series.Points.xValues, yv = series.Points.yValues;
            int count = xv.Count;
            // Every ChartType other than FastPoint is drawn as a polyline here, whereas the
            // library draws each chart type its own way, for example Column as bars.
            if (series.ChartType == SeriesChartType.FastPoint)
            {
                float size = Math.Max(2, series.BorderWidth + 1);
                using (var brush = new SolidBrush(color))
                {
                    for (int i = 0; i < count; i++)
                    {
                        if (!IsFinite(xv[i]) || !IsFinite(yv[i])) continue;
                        g.FillRectangle(brush, xs.Pixel(xv[i]) - size / 2, ys.Pixel(yv[i]) - size / 2, size, size);
                    }
                }
            }
            else
            {
                // A point that is not a number ends one line; the next number starts another.
                using (var pen = new Pen(color, Math.Max(1, series.BorderWidth)))
                {
                    var run = new List<PointF>();
                    for (int i = 0; i <= count; i++)
                    {
                        if (i < count && IsFinite(xv[i]) && IsFinite(yv[i]))
                        {
                            run.Add(new PointF(xs.Pixel(xv[i]), ys.Pixel(yv[i])));
                            continue;
                        }
                        if (run.Count > 1) g.DrawLines(pen, run.ToArray());
                        run.Clear();
                    }
                }
            }
        }

        // X labels sit under the plot, row 0 first; Y labels to the left of it, row 0 nearest.
        private void DrawLabels(Graphics g, Axis axis, AxisScale s, RectangleF plot, bool isX)
        {
            if (!axis.LabelStyle.Enabled) return;
            if (axis.CustomLabels.Count == 0)
            {
                foreach (double v in s.Steps(axis.LabelStyle.Interval))
                {
                    float p = s.Pixel(v);
                    DrawTick(g, p, plot, isX);
                    DrawLabel(g, v.ToString(), Brushes.Black, p, 0, plot, isX);
                }
                return;
            }
            foreach (CustomLabel label in axis.CustomLabels)
            {
                double middle = (label.fromPosition + label.toPosition) / 2;
                if (!s.Holds(middle)) continue;
                float p = s.Pixel(middle);
                if (label.gridTicks == GridTickTypes.TickMark) DrawTick(g, p, plot, isX);
                using (var brush = new SolidBrush(label.ForeColor))
                {
                    RectangleF text = DrawLabel(g, label.text, brush, p, label.rowIndex, plot, isX);
                    if (label.markStyle == LabelMarkStyle.SideMark)
                    {
                        // A bracket over From..To on the plot's side of the text, its ends toward the text.
                        float a = s.Pixel(s.Clamp(label.fromPosition)), b = s.Pixel(s.Clamp(label.toPosition));
                        using (var pen = new Pen(label.ForeColor))
                        {
                            if (isX)
                            {
                                float y = text.Top;
                                g.DrawLine(pen, a, y, b, y);
                                g.DrawLine(pen, a, y, a, y + 3);
                                g.DrawLine(pen, b, y, b, y + 3);
                            }
                            else
                            {
                                float x = text.Right + 1;
                                g.DrawLine(pen, x, a, x, b);
                                g.DrawLine(pen, x, a, x - 3, a);
                                g.DrawLine(pen, x, b, x - 3, b);
                            }
                        }
                    }
                }
            }
        }

        private static void DrawTick(Graphics g, float p, RectangleF plot, bool isX)
        {
            if (isX) g.DrawLine(Pens.Black, p, plot.Bottom, p, plot.Bottom + TickLength);
            else g.DrawLine(Pens.Black, plot.Left - TickLength, p, plot.Left, p);
        }

        // Returns the rectangle the text took.
        private RectangleF DrawLabel(Graphics g, string text, Brush brush, float p, int row, RectangleF plot, bool isX)
        {
            SizeF size = g.MeasureString(text, Font);
            PointF at = isX
                ? new PointF(p - size.Width / 2, plot.Bottom + TickLength + row * (Font.Height + 2))
                : new PointF(plot.Left - TickLength - 2 - row * 4 * Font.Height - size.Width, p - size.Height / 2);
            g.DrawString(text, Font, brush, at);
            return new RectangleF(at, size);
        }
    }

    /// <summary>The stand-in draws no legends; the form only clears them.</summary>
    public class LegendCollection
    {
        /// <summary>
        /// The body is empty, so no legend is removed. The library's Clear empties its collection
        /// of Legend objects, which this stub never holds.
        /// </summary>
        public void Clear()
        {
        }
    }

    /// <summary>The stand-in draws no titles; the form only clears them.</summary>
    public class TitleCollection
    {
        public void Clear()
        {
        }
    }
}
