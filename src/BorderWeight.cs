/*
 * Thickness of a cell border line, from hairline to thick.
 */
namespace JalvoRia.ExcelGridView
{
    public enum BorderWeight
    {
        Hairline,
        Thin,
        Medium,
        Thick
    }
}
