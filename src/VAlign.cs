/*
 * Vertical placements of a cell's text, including justify and distributed.
 */
namespace JalvoRia.ExcelGridView
{
    public enum VAlign
    {
        Top,
        Center,
        Bottom,
        Justify,
        Distributed
    }
}
