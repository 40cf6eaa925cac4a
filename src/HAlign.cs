/*
 * Horizontal placements of a cell's text, including justify and distributed.
 */
namespace JalvoRia.ExcelGridView
{
    public enum HAlign
    {
        Left,
        Center,
        Right,
        Justify,
        Distributed
    }
}
