// Stand-in for Excel's interop types (Microsoft.Office.Interop.Excel) used by
// DataTableExtensions.ToExcel. Excel is a host program that isn't here, and the caller creates
// it through COM (Type.GetTypeFromCLSID), which aborts Mono: these types only let the code
// compile. They keep the cells in memory and SaveAs writes them as tab-separated text.
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace Microsoft.Office.Interop.Excel
{
    /// <summary>
    /// The spreadsheet program: its workbooks and the active sheet.
    /// </summary>
    public class Application
    {
        public Application()
        {
            Workbooks = new Workbooks();
        }

        public Workbooks Workbooks { get; private set; }

        /// <summary>
        /// The sheet of the last workbook added, or null when there is none.
        /// </summary>
        public _Worksheet ActiveSheet
        {
            get { return Workbooks.Count == 0 ? null : Workbooks.Last.Sheet; }
        }

        public bool Visible { get; set; }

        /// <summary>
        /// Closes all workbooks.
        /// </summary>
        public void Quit()
        {
            Workbooks.Clear();
        }
    }

    /// <summary>
    /// The open workbooks.
    /// </summary>
    public class Workbooks
    {
        private readonly List<Workbook> books = new List<Workbook>();

        public int Count
        {
            get { return books.Count; }
        }

        internal Workbook Last
        {
            get { return books[books.Count - 1]; }
        }

        /// <summary>
        /// Adds a workbook with one empty sheet.
        /// </summary>
        public Workbook Add()
        {
            Workbook book = new Workbook();
            books.Add(book);
            return book;
        }

        internal void Clear()
        {
            books.Clear();
        }
    }

    /// <summary>
    /// A workbook with a single sheet.
    /// </summary>
    public class Workbook
    {
        public Workbook()
        {
            Sheet = new _Worksheet();
        }

        internal _Worksheet Sheet { get; private set; }
    }

    /// <summary>
    /// A sheet of cells.
    /// </summary>
    public class _Worksheet
    {
        public _Worksheet()
        {
            Cells = new Range();
        }

        public Range Cells { get; private set; }

        /// <summary>
        /// Writes the filled cells, row by row, as tab-separated text.
        /// </summary>
        public void SaveAs(string Filename)
        {
            StringBuilder text = new StringBuilder();
            int rows = Cells.Values.Keys.Select(k => k.Key).DefaultIfEmpty(0).Max();
            int cols = Cells.Values.Keys.Select(k => k.Value).DefaultIfEmpty(0).Max();
            for (int row = 1; row <= rows; row++)
            {
                for (int col = 1; col <= cols; col++)
                {
                    if (col > 1)
                        text.Append('\t');
                    text.Append(Cells[row, col]);
                }
                text.AppendLine();
            }
            File.WriteAllText(Filename, text.ToString());
        }
    }

    /// <summary>
    /// Cells addressed by 1-based row and column.
    /// </summary>
    public class Range
    {
        internal readonly Dictionary<KeyValuePair<int, int>, object> Values = new Dictionary<KeyValuePair<int, int>, object>();

        public object this[int RowIndex, int ColumnIndex]
        {
            get
            {
                object value;
                return Values.TryGetValue(new KeyValuePair<int, int>(RowIndex, ColumnIndex), out value) ? value : null;
            }
            set { Values[new KeyValuePair<int, int>(RowIndex, ColumnIndex)] = value; }
        }
    }
}
