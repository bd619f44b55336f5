// Stand-in for System.Windows.Forms.DataVisualization.Charting, whose Mono build throws NotImplementedException: only the members Form_DataRec calls, drawing the series as lines.
namespace System.Windows.Forms.DataVisualization.Charting
{
    /// <summary>How a series is drawn: FastLine joins its points with lines, FastPoint marks each point.</summary>
    public enum SeriesChartType
    {
        FastLine,
        FastPoint,
    }

    /// <summary>The line style of a grid.</summary>
    public enum ChartDashStyle
    {
        Solid,
        Dash,
        Dot,
    }

    /// <summary>SideMark draws a bracket over the range a custom label covers.</summary>
    public enum LabelMarkStyle
    {
        None,
        SideMark,
    }

    /// <summary>TickMark draws a short tick at the centre of a custom label.</summary>
    public enum GridTickTypes
    {
        None,
        TickMark,
    }

    /// <summary>Only Auto: the axes hold plain numbers.</summary>
    public enum DateTimeIntervalType
    {
        Auto,
    }
}
