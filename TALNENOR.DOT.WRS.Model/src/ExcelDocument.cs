using System.IO;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Spreadsheet;

namespace TALNENOR.DOT.WRS.Model
{
	/// <summary>
	/// Lays down the empty workbook that ExcelExport fills: "Sheet2" for the report settings and
	/// "Sheet1" for the data, whose part is added last, and a stylesheet whose cell format 1 is
	/// the bold header and 2 the data.
	/// </summary>
	public class ExcelDocument
	{
		/// <summary>
		/// Writes the package to the stream and leaves the stream open at its start.
		/// </summary>
		public void CreatePackage(Stream stream)
		{
			using (SpreadsheetDocument document = SpreadsheetDocument.Create(stream, SpreadsheetDocumentType.Workbook))
			{
				WorkbookPart workbookPart = document.AddWorkbookPart();
				workbookPart.Workbook = new Workbook(new Sheets());

				WorkbookStylesPart stylesPart = workbookPart.AddNewPart<WorkbookStylesPart>();
				stylesPart.Stylesheet = new Stylesheet(
					new Fonts(new Font(), new Font(new Bold())),
					new Fills(new Fill(new PatternFill { PatternType = PatternValues.None }),
						new Fill(new PatternFill { PatternType = PatternValues.Gray125 })),
					new Borders(new Border()),
					new CellFormats(new CellFormat(),
						new CellFormat { FontId = 1, ApplyFont = true },
						new CellFormat { FontId = 0 }));

				// The data sheet's part is added last but listed first.
				string settingsId = AddSheetPart(workbookPart);
				string dataId = AddSheetPart(workbookPart);
				workbookPart.Workbook.Sheets.Append(
					new Sheet { Id = dataId, SheetId = 1, Name = "Sheet1" },
					new Sheet { Id = settingsId, SheetId = 2, Name = "Sheet2" });
			}
			stream.Seek(0, SeekOrigin.Begin);
		}

		private static string AddSheetPart(WorkbookPart workbookPart)
		{
			WorksheetPart worksheetPart = workbookPart.AddNewPart<WorksheetPart>();
			worksheetPart.Worksheet = new Worksheet(new SheetData());
			return workbookPart.GetIdOfPart(worksheetPart);
		}
	}
}
