/*
 * Writes a DataTable into a spreadsheet package on the given stream, and when the package has a
 * sheet named Sheet2, also writes a sorted list of report parameters there. ExportDataTable first
 * has ExcelDocument write the package. It then reopens the same stream for editing, appends a
 * header row and one row per data row, and renames the sheets. Every value goes through
 * createTextCell as an inline-string cell, with its reference built by getColumnName. Changes
 * reach the stream when the SpreadsheetDocument is disposed at the end of the using block.
 */
using System;
using System.Data;
using System.IO;
using System.Collections.Generic;
using System.Linq;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Spreadsheet;

namespace TALNENOR.DOT.WRS.Model
{
    public class ExcelExport
    {
        /// <summary>
        /// Rows follow table order: the header is row 1 and DataRow i is row i + 2, so a table with
        /// 3 rows fills rows 1 to 4. paramCol is read only when the settings sheet exists.
        /// </summary>
        public void ExportDataTable(DataTable table, Stream exportStream, string reportName, Dictionary<string, ReportParam> paramCol)
        {
            ExcelDocument document = new ExcelDocument();
            // The package must be on the stream before Open, and the code below expects it to hold
            // a worksheet part with SheetData and a sheet named Sheet1.
            document.CreatePackage(exportStream);

            using (SpreadsheetDocument spreadSheet = SpreadsheetDocument.Open(exportStream, true))
            {
                WorkbookPart workbookPart = spreadSheet.WorkbookPart;
                // The last worksheet part in enumeration order receives the data; the part is not
                // looked up by sheet name.
                WorksheetPart worksheetPart = workbookPart.WorksheetParts.Last();
                SheetData sheet = worksheetPart.Worksheet.GetFirstChild<SheetData>();

                Row excelRow = new Row();
                excelRow.RowIndex = 1;
                excelRow.StyleIndex = 1;


                Columns columns = new Columns();



                foreach (DataColumn dataColumn in table.Columns)
                {
                    Column col = new Column();
                    col.Min = Convert.ToUInt32(dataColumn.Ordinal + 1);
                    col.Max = Convert.ToUInt32(dataColumn.Ordinal + 1);
                    // Width is the caption length in characters, so a caption of "Amount" gives
                    // width 6 and an empty caption gives 0; the header text below uses ColumnName,
                    // not Caption.
                    col.Width = dataColumn.Caption.Length;
                    col.BestFit = true;
                    col.CustomWidth = true;
                    columns.Append(col);



                    // IndexOf gives the same zero-based position as Ordinal, so the first column's
                    // header lands in A1.
                    Cell cell = createTextCell(table.Columns.IndexOf(dataColumn) + 1, 1, dataColumn.ColumnName);
                    cell.StyleIndex = 1;
                    excelRow.AppendChild(cell);
                }

                // The header row is appended before any data row because rows in SheetData go in
                // ascending RowIndex order.
                sheet.AppendChild(excelRow);

 
                for (int i = 0; i < table.Rows.Count; i++)
                {
                    DataRow row = table.Rows[i];
                    // i + 2 skips the header: DataRow 0 becomes spreadsheet row 2.
                    sheet.AppendChild(createContentRow(row, i + 2));
                }

                //make sure to insert the columns definitions before the data
                worksheetPart.Worksheet.InsertBefore(columns, sheet);


                // A null reportName leaves the sheet named Sheet1.
                SetSheetName(reportName, "Sheet1", spreadSheet);


                // The settings sheet is optional: with no sheet named Sheet2, GetWorksheet returns
                // null and no parameters are written.
                Worksheet settingsWorksheet = GetWorksheet(spreadSheet, "Sheet2");
                if (settingsWorksheet != null)
                {
                    SetSheetName("Report Settings", "Sheet2", spreadSheet);
                    SheetData settingsSheet = settingsWorksheet.GetFirstChild<SheetData>();


                    Row settingsHeaderRow = new Row();
                    settingsHeaderRow.RowIndex = 1;
                    settingsHeaderRow.StyleIndex = 1;

                    Cell settingsHeaderCell = createTextCell(1, 1, "Variable Name");
                    settingsHeaderCell.StyleIndex = 1;
                    settingsHeaderRow.AppendChild(settingsHeaderCell);

                    settingsHeaderCell = createTextCell(2, 1, "Actual Value");
                    settingsHeaderCell.StyleIndex = 1;

                    settingsHeaderRow.AppendChild(settingsHeaderCell);

                    settingsHeaderCell = createTextCell(3, 1, "GUI Value");
                    settingsHeaderCell.StyleIndex = 1;

                    settingsHeaderRow.AppendChild(settingsHeaderCell);


                    settingsSheet.AppendChild(settingsHeaderRow);

                    // Sorting by key fixes the settings rows' order regardless of the order
                    // entries were added to the dictionary.
                    var sortedPairs = 
                        from pair in paramCol orderby pair.Key select pair;

                    var row = 2;
                    foreach (KeyValuePair<string, ReportParam> item in sortedPairs)
                    {
                        var reportParam = item.Value;
                        // The _ReportUserID parameter also becomes the package's Creator property;
                        // its value must be non-null because ToString is called on it.
                        if (reportParam.ParamName == "_ReportUserID")
                        {
                            spreadSheet.PackageProperties.Creator = reportParam.ParamValue.ToString();
                        }
                        //row 1 is the header row so start at row 2
                        settingsSheet.AppendChild(createContentRow(reportParam, row));
                        row++;
                    }
                }
            }
        }

        /// <summary>
        /// Turns a 1-based column number into letters in bijective base 26. For 28: remainder (27 %
        /// 26) = 1 gives B and dividend becomes (28 - 1) / 26 = 1; remainder 0 then gives A, so the
        /// result is AB. 26 gives Z, 27 gives AA, and zero or a negative number gives an empty
        /// string.
        /// </summary>
        private string getColumnName(int columnIndex)
        {
            int remainder;
            int dividend = columnIndex;
            string columnName = string.Empty;

            while (dividend > 0)
            {
                remainder = (dividend - 1) % 26;
                columnName = Convert.ToChar(65 + remainder) + columnName;
                dividend = (dividend - remainder)/26;
            }

            return columnName;
        }


        /// <summary>
        /// Numbers and dates are also stored as text from cellValue.ToString(), so DBNull becomes
        /// empty text and a null value throws. The reference joins letters and row, e.g. column 3,
        /// row 5 gives C5.
        /// </summary>
        private Cell createTextCell(int columnIndex, int rowIndex, object cellValue)
        {
            var excelCell = new Cell();
            excelCell.DataType = CellValues.InlineString;


            excelCell.CellReference = getColumnName(columnIndex) + rowIndex;
            var inlineString = new InlineString();
            var text = new Text();

            text.Text = cellValue.ToString();
            inlineString.AppendChild(text);
            excelCell.AppendChild(inlineString);
            return excelCell;
        }
        /// <summary>
        /// Cells are filled by column position, so they line up with the header row written in
        /// ExportDataTable.
        /// </summary>
        private Row createContentRow(DataRow dataRow, int rowIndex)
        {
            var excelRow = new Row();
            excelRow.RowIndex = Convert.ToUInt32(rowIndex);

            for (int i = 0; i < dataRow.Table.Columns.Count; i++)
            {
                Cell cell = createTextCell(i + 1, rowIndex, dataRow[i]);
                cell.StyleIndex = 2;
                excelRow.AppendChild(cell);
            }

            return excelRow;
        }


        /// <summary>
        /// Puts one parameter's name, actual value and display value in columns A to C, matching
        /// the settings header row.
        /// </summary>
        private Row createContentRow(ReportParam reportParam, int rowIndex)
        {
            var excelRow = new Row();
            excelRow.RowIndex = Convert.ToUInt32(rowIndex);

            Cell cell = createTextCell(1, rowIndex, reportParam.ParamName);
            cell.StyleIndex = 2;
            excelRow.AppendChild(cell);

            cell = createTextCell(2, rowIndex, reportParam.ParamValue);
            cell.StyleIndex = 2;
            excelRow.AppendChild(cell);

            cell = createTextCell(3, rowIndex, reportParam.ParamDisplayValue);
            cell.StyleIndex = 2;
            excelRow.AppendChild(cell);


            return excelRow;
        }




        /// <summary>
        /// Renames the sheet currently called DefaultSheetName. SingleOrDefault throws when two
        /// sheets share that name, and when none has it the assignment fails on the null result.
        /// </summary>
        private static void SetSheetName(string excelSpreadSheetName, string DefaultSheetName,
                                         SpreadsheetDocument spreadSheet)
        {
            // Set the speadsheet name and the name is displayed in the tab for the speadsheet
            excelSpreadSheetName = excelSpreadSheetName ?? DefaultSheetName;
            Sheet sheet =
                (from s in spreadSheet.WorkbookPart.Workbook.Descendants<Sheet>()
                 where s.Name == DefaultSheetName
                 select s).SingleOrDefault();
            sheet.Name = excelSpreadSheetName;
        }


        /// <summary>
        /// Reaches the worksheet through the Sheet's relationship Id; returns null when no sheet
        /// has the name, and uses the first when several do.
        /// </summary>
        private static Worksheet GetWorksheet(SpreadsheetDocument document, string worksheetName)
        {
            IEnumerable<Sheet> sheets = document.WorkbookPart.Workbook.Descendants<Sheet>().Where(s => s.Name == worksheetName);

            if (sheets.Count() == 0)
            {
                // The specified worksheet does not exist.
                return null;
            }

            WorksheetPart wsPart = (WorksheetPart)document.WorkbookPart.GetPartById(sheets.First().Id);
            return wsPart.Worksheet;
        }
    }
}
