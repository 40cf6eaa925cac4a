/*
 * Line patterns a cell border can take, including no line.
 */
namespace JalvoRia.ExcelGridView
{
    public enum LineStyle
    {
        LineStyleNone,
        Continuous,
        Dash,
        DashDot,
        DashDotDot,
        Dot,
        Double,
        SlantDashDot
    }
}
