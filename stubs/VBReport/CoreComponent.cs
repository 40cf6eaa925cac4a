// Stand-in for the VBReport library: opens a workbook with NPOI and tells its sheets.
using System.Collections.Generic;
using System.IO;
using NPOI.HSSF.UserModel;
using NPOI.SS.UserModel;
using NPOI.XSSF.UserModel;

namespace VBReport
{
    public enum ExcelFileType { Xls, Xlsx }

    public class CoreComponent
    {
        internal IWorkbook Book;

        public ExcelFileType ExcelFileType { get; set; }
        public int SheetNo { get; set; }
        public int SheetCount { get { return Book.NumberOfSheets; } }
        public string SheetName { get { return Book.GetSheetName(SheetNo); } }
        // Both readers are NPOI's, so the open book serves either name.
        public CoreComponent XlsxCore { get { return this; } }
        public CoreComponent XlsCore { get { return this; } }

        public void OpenBook(string fileName, string password)
        {
            using (FileStream stream = new FileStream(fileName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                Book = ExcelFileType == ExcelFileType.Xls ? (IWorkbook)new HSSFWorkbook(stream) : new XSSFWorkbook(stream);
        }

        /// <summary>
        /// The index of the sheet of that name, or the book's active sheet when none has it.
        /// </summary>
        public int SheetNo2(string sheetName)
        {
            int index = Book.GetSheetIndex(sheetName);
            return index >= 0 ? index : Book.ActiveSheetIndex;
        }

        public List<string> GetVarNames()
        {
            List<string> names = new List<string>();
            foreach (IName name in Book.GetAllNames())
                names.Add(name.NameName);
            return names;
        }

        public void CloseBook(bool save)
        {
            Book.Close();
        }
    }
}
