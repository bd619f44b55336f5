// Stand-in for System.Windows.Forms.DataVisualization.Charting, whose Mono build throws NotImplementedException: only the members Form_DataRec calls, drawing the series as lines.
using System.Collections.ObjectModel;
using System.Drawing;

namespace System.Windows.Forms.DataVisualization.Charting
{
    /// <summary>
    /// A plot region of the chart: its axes, its place in the chart (Position) and the place of
    /// its plot rectangle inside it (InnerPlotPosition).
    /// </summary>
    public class ChartArea : ChartElement
    {

        public ChartArea()
        {
            AxisX = new Axis(this);
            AxisY = new Axis(this);
        }

        public string Name { get; set; } = "";
        /// <summary>Fills the plot rectangle; Empty leaves the chart's background.</summary>
        public Color BackColor { get; set; } = Color.Empty;
        /// <summary>Kept only: no shadow is drawn.</summary>
        public Color ShadowColor { get; set; } = Color.Empty;
        /// <summary>The area in percent of the chart.</summary>
        public ElementPosition Position { get; } = new ElementPosition();
        /// <summary>The plot rectangle in percent of the area.</summary>
        public ElementPosition InnerPlotPosition { get; } = new ElementPosition();
        public Axis AxisX { get; }
        public Axis AxisY { get; }
    }

    /// <summary>
    /// Base of the chart's areas and series: each tells its chart when it changed.
    /// </summary>
    public class ChartElement
    {
        internal Chart chart;

        internal void Changed() => chart?.Changed();
    }

    public class ChartElementCollection<T> : Collection<T> where T : ChartElement
    {
        private readonly Chart chart;

        internal ChartElementCollection(Chart chart) { this.chart = chart; }

        protected override void InsertItem(int index, T item)
        {
            item.chart = chart;
            base.InsertItem(index, item);
            chart.Changed();
        }
    }

    /// <summary>
    /// A rectangle in percent of its parent.
    /// </summary>
    public class ElementPosition
    {
        /// <summary>Kept only: the form places its area and plot itself.</summary>
        public bool Auto { get; set; } = true;
        public float X { get; set; }
        public float Y { get; set; }
        public float Width { get; set; }
        public float Height { get; set; }
        public SizeF Size => new SizeF(Width, Height);
    }

    /// <summary>
    /// An axis of an area. Minimum and Maximum bound the values drawn (NaN: the range of the
    /// data); Interval spaces the grid lines and labels where they set none (NaN or 0: a fifth of
    /// the range).
    /// </summary>
    public class Axis
    {
        private readonly ChartArea area;

        internal Axis(ChartArea area)
        {
            this.area = area;
            CustomLabels = new CustomLabelsCollection(this);
        }

        public double Minimum { get; set; } = double.NaN;
        public double Maximum { get; set; } = double.NaN;
        public double Interval { get; set; } = double.NaN;
        public Grid MajorGrid { get; } = new Grid(true);
        public Grid MinorGrid { get; } = new Grid(false);
        public LabelStyle LabelStyle { get; } = new LabelStyle();
        /// <summary>Kept only: labels are drawn in the chart's font.</summary>
        public bool IsLabelAutoFit { get; set; } = true;
        /// <summary>When it holds labels, they are drawn instead of the values at each interval.</summary>
        public CustomLabelsCollection CustomLabels { get; }

        internal void Changed() => area.Changed();
    }

    /// <summary>Grid lines across the plot, one at each Interval from the axis Minimum.</summary>
    public class Grid
    {
        internal Grid(bool enabled) { Enabled = enabled; }

        public bool Enabled { get; set; }
        /// <summary>NaN or 0: the axis Interval.</summary>
        public double Interval { get; set; } = double.NaN;
        public Color LineColor { get; set; } = Color.Black;
        public ChartDashStyle LineDashStyle { get; set; } = ChartDashStyle.Solid;
    }

    /// <summary>The axis labels: Enabled shows or hides them all.</summary>
    public class LabelStyle
    {
        public bool Enabled { get; set; } = true;
        /// <summary>Spacing of the value labels; NaN or 0: the axis Interval.</summary>
        public double Interval { get; set; } = double.NaN;
        /// <summary>Kept only: the axes hold plain numbers.</summary>
        public DateTimeIntervalType IntervalType { get; set; } = DateTimeIntervalType.Auto;
    }

    /// <summary>
    /// A text placed beside the axis at the middle of the range From..To, in row RowIndex (0 next
    /// to the plot, 1 beyond it, ...).
    /// </summary>
    public class CustomLabel
    {
        internal readonly double fromPosition;
        internal readonly double toPosition;
        internal readonly string text;
        internal readonly int rowIndex;
        internal readonly LabelMarkStyle markStyle;
        internal readonly GridTickTypes gridTicks;

        public CustomLabel(double fromPosition, double toPosition, string text, int labelRow, LabelMarkStyle markStyle)
            : this(fromPosition, toPosition, text, labelRow, markStyle, GridTickTypes.None)
        {
        }

        public CustomLabel(double fromPosition, double toPosition, string text, int labelRow, LabelMarkStyle markStyle, GridTickTypes gridTick)
        {
            this.fromPosition = fromPosition;
            this.toPosition = toPosition;
            this.text = text ?? "";
            this.rowIndex = labelRow;
            this.markStyle = markStyle;
            this.gridTicks = gridTick;
        }

        public Color ForeColor { get; set; } = Color.Black;
    }

    public class CustomLabelsCollection : Collection<CustomLabel>
    {
        private readonly Axis axis;

        internal CustomLabelsCollection(Axis axis) { this.axis = axis; }

        protected override void InsertItem(int index, CustomLabel item)
        {
            base.InsertItem(index, item);
            axis.Changed();
        }

        protected override void ClearItems()
        {
            base.ClearItems();
            axis.Changed();
        }
    }
}
