/*
 * Exports a DataTable either as delimited text or into a new Excel workbook driven through COM.
 * ToCsv writes one header line of column names and then one line per row, wrapping every field in
 * the delimiter string and doubling any delimiter found inside a value. ToExcel fills the active
 * sheet of a fresh workbook, with headings in row 1 and data from row 2. It then either saves the
 * sheet and quits Excel, or leaves Excel visible for the user. The two methods share no state.
 */
using System;
using System.IO;
using System.Data;
using System.Text;
using Excel = Microsoft.Office.Interop.Excel; 
using System.Runtime.InteropServices;
using NorriZo.Framework.Basis.Extensions;

namespace NorriZo.Framework.Basis.Extensions
{
    public static class DataTableExtensions
    {
        public static void ToCsv(this DataTable Source, string FileName, string Delimiter = "\"", string Seperator = ";")
        {
            // The writer opens with append set to false, so an existing file is truncated even
            // when Source turns out to be null and nothing is written.
            using (StreamWriter sw = new StreamWriter(FileName, false, Encoding.Default))
            {
                if (Source == null)
                    return;

                string pString = "";
                // Schreibt die Spaltennamen  
                for (int i = 0; i < Source.Columns.Count; i++)
                {
                    // With the defaults, a column named a"b becomes "a""b". Every field except the
                    // last is followed by the separator, so lines carry no trailing separator.
                    pString += Delimiter + Source.Columns[i].ColumnName.Replace(Delimiter, Delimiter + Delimiter) + Delimiter + ((i == Source.Columns.Count - 1) ? "" : Seperator);
                }
                // Eine Zeile im Textbaustein eingeben  
                sw.WriteLine(pString);
                // Schreibt alle Tabellenzeilen  
                foreach (DataRow pRow in Source.Rows)
                {
                    pString = "";
                    for (int l = 0; l < Source.Columns.Count; l++)
                    {
                        // DBNull cells become an empty quoted field. Other values go through
                        // ToString, so numbers and dates follow the current culture's formatting.
                        pString += Delimiter + (pRow.IsNull(Source.Columns[l].ColumnName) ? "" : pRow[Source.Columns[l].ColumnName].ToString().Replace(Delimiter, Delimiter + Delimiter)) + Delimiter + ((l == Source.Columns.Count - 1) ? "" : Seperator);
                    }
                    sw.WriteLine(pString);
                }
            }
        }

        public static void ToExcel(this DataTable tbl, string excelFilePath = null)
        {
            try
            {
                // This validation exception is caught by the outer handler below and rewrapped
                // like any other failure.
                if (tbl == null || tbl.Columns.Count == 0)
                    throw new Exception("ExportToExcel: Null or empty input table!\n");

                // load excel, and create a new workbook
                Excel.Application excelApp = (Excel.Application)Activator.CreateInstance(Type.GetTypeFromCLSID(new Guid("00024500-0000-0000-C000-000000000046") ));
                // Adding a workbook makes its first sheet the ActiveSheet that is read next.
                excelApp.Workbooks.Add();
                
                // single worksheet
                Excel._Worksheet _Worksheet = excelApp.ActiveSheet;
                
                // column headings
                for (var i = 0; i < tbl.Columns.Count; i++)
                {
                    // Excel cells are 1-based, so column i lands in sheet column i+1.
                    _Worksheet.Cells[1, (i + 1)] = tbl.Columns[i].ColumnName;
                }
                
                // rows
                for (var i = 0; i < tbl.Rows.Count; i++)
                {
                    for (var j = 0; j < tbl.Columns.Count; j++)
                    {
                        // Data row i goes to sheet row i+2, below the headings. DBNull and
                        // whitespace-only values are skipped and their cells stay empty.
                        if (tbl.Rows[i][j] != DBNull.Value && !string.IsNullOrWhiteSpace(tbl.Rows[i][j].ToString()))
                            _Worksheet.Cells[(i + 2), (j + 1)] = tbl.Rows[i][j];
                    }
                }

                if (!string.IsNullOrEmpty(excelFilePath))
                {
                    try
                    {
                        _Worksheet.SaveAs(excelFilePath);
                        // Quit runs only after SaveAs has succeeded.
                        excelApp.Quit();
                    }
                    catch (Exception ex)
                    {
                        throw new Exception(
                            string.Format("ExportToExcel: Excel file could not be saved! Check filepath.\n{0}", 
                            excelFilePath)+ ex.Message);
                    }
                }
                else
                { // no file path is given
                    // With no path, Excel stays open and visible so the user can save or discard
                    // the workbook.
                    excelApp.Visible = true;
                }
            }
            catch (Exception ex)
            {
                // Callers always receive a plain Exception whose message carries the inner message
                // text behind an "ExportToExcel:" prefix.
                throw new Exception("ExportToExcel: \n" + ex.Message);
            }
        }
    }
}
