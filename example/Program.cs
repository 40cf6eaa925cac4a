/*
 * Opens the workbook named on the command line in an ExcelGridView filling an 800 by 600 window,
 * and puts the active cell's position and text in the title bar whenever the active cell changes.
 */
using System;
using System.Windows.Forms;

namespace JalvoRia.ExcelGridView.Example
{
    /// <summary>
    /// Shows one sheet of a workbook: Example.exe BOOK.xlsx [SHEET]
    /// </summary>
    static class Program
    {
        [STAThread]
        static void Main(string[] args)
        {
            Form form = new Form();
            form.Width = 800;
            form.Height = 600;
            ExcelGridView grid = new ExcelGridView();
            grid.Dock = DockStyle.Fill;
            form.Controls.Add(grid);
            grid.ActiveCellChanged += (sender, e) => form.Text = grid.ActiveCellPoint + " " + grid.ActiveCellInfo.Text;
            // SheetName is set before FileName, as the tests also do, since assigning FileName is
            // what loads the book.
            if (args.Length > 1)
                grid.SheetName = args[1];
            if (args.Length > 0)
                grid.FileName = args[0];
            Application.Run(form);
        }
    }
}
