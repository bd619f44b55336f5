// Stand-in for System.Windows.Forms.DataVisualization.Charting, whose Mono build throws NotImplementedException: only the members Form_DataRec calls, drawing the series as lines.
using System.Collections.Generic;
using System.Drawing;

namespace System.Windows.Forms.DataVisualization.Charting
{
    /// <summary>
    /// A list of (x, y) points drawn in the area named by ChartArea (an empty name: the first
    /// area), in Color with lines BorderWidth wide.
    /// </summary>
    public class Series : ChartElement
    {

        public Series()
        {
            Points = new DataPointCollection(this);
        }

        public string Name { get; set; } = "";
        public string ChartArea { get; set; } = "";
        public SeriesChartType ChartType { get; set; } = SeriesChartType.FastLine;
        public Color Color { get; set; } = Color.Empty;
        public int BorderWidth { get; set; } = 1;
        /// <summary>Kept only: FastLine and FastPoint draw no border.</summary>
        public Color BorderColor { get; set; } = Color.Empty;
        /// <summary>Kept only: no background image is drawn.</summary>
        public Color BackImageTransparentColor { get; set; } = Color.Empty;
        /// <summary>Kept only: the form shows no value labels.</summary>
        public bool IsValueShownAsLabel { get; set; }
        public Color LabelForeColor { get; set; } = Color.Black;
        public DataPointCollection Points { get; }
    }

    public class DataPointCollection
    {
        private readonly Series series;
        internal readonly List<double> xValues = new List<double>();
        internal readonly List<double> yValues = new List<double>();

        internal DataPointCollection(Series series) { this.series = series; }

        /// <summary>Appends a point and returns its index.</summary>
        public int AddXY(double xValue, double yValue)
        {
            xValues.Add(xValue);
            yValues.Add(yValue);
            series.Changed();
            return xValues.Count - 1;
        }

        public void Clear()
        {
            xValues.Clear();
            yValues.Clear();
            series.Changed();
        }
    }
}
